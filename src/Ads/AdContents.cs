/*
 * Holds the ad items of one AdContent XML config, keyed by location id, and fills in their
 * textures. The constructor parses the XML through LoadContents. StartDownloads then loads local
 * textures at once and starts a WWW request for each http URL, which Update polls and completes
 * later. Each texture that arrives raises an AdContentMessage from the root node. View and click
 * counters live on the items, and GetStats and ResetStats read or zero them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Serialization;
using Core;
using UnityEngine;
using Geometry;

namespace Ads
{
	public class AdContents
	{
		/// <summary>
		/// One ad slot parsed from an AdContent element; Texture stays null until a local load or
		/// download succeeds.
		/// </summary>
		public class AdContentItem
		{
			public int LocationId;

			public string ResourceUrl;

			public string ClickUrl;

			public int ResourceId;

			public Texture2D Texture;

			public int ViewCount;

			public int ClickCount;

			public ProfileStats.LocationStats ToStats()
			{
				return new ProfileStats.LocationStats
				{
					LocationId = LocationId,
					ResourceId = ResourceId,
					ViewCount = ViewCount,
					ClickCount = ClickCount
				};
			}
		}

		private const string cResourceUrl = "resourceurl";

		private const string cResourceId = "resourceid";

		private const string cLocationId = "locationid";

		private const string cClickUrl = "clickurl";

		private const string cEdition = "edition";

		/// <summary>
		/// Items by location id; LoadContents replaces the whole dictionary.
		/// </summary>
		private Dictionary<int, AdContentItem> m_adresources = new Dictionary<int, AdContentItem>();

		/// <summary>
		/// Pending requests by location id; an entry is removed once its request is done, whether
		/// it succeeded or not.
		/// </summary>
		private Dictionary<int, WWW> m_downloads = new Dictionary<int, WWW>();

		public AdContents(string textConfigFile)
		{
			LoadContents(textConfigFile);
		}

		public AdContentItem GetContent(int locationId)
		{
			AdContentItem value;
			if (m_adresources.TryGetValue(locationId, out value))
			{
				return value;
			}
			return null;
		}

		public void ResetStats()
		{
			foreach (KeyValuePair<int, AdContentItem> adresource in m_adresources)
			{
				adresource.Value.ViewCount = 0;
				adresource.Value.ClickCount = 0;
			}
		}

		public List<ProfileStats.LocationStats> GetStats()
		{
			List<ProfileStats.LocationStats> list = new List<ProfileStats.LocationStats>();
			foreach (KeyValuePair<int, AdContentItem> adresource in m_adresources)
			{
				ProfileStats.LocationStats asStatsAd = adresource.Value.ToStats();
				Globals.TraceCategoryMessage(LogCat.DIGA, "Getting stats for location id " + adresource.Key + ": " + adresource.Value.ViewCount + "/" + adresource.Value.ClickCount, null);
				list.Add(asStatsAd);
			}
			return list;
		}

		/// <summary>
		/// Finished keys are collected first and removed after the loop, because the dictionary
		/// cannot change while it is enumerated. A failed request, or one whose data yields no
		/// texture, is still removed, so it is not retried unless StartDownloads runs again and
		/// finds Texture still null.
		/// </summary>
		public void Update()
		{
			List<int> list = new List<int>();
			foreach (KeyValuePair<int, WWW> download in m_downloads)
			{
				if (download.Value.isDone)
				{
					list.Add(download.Key);
					if (download.Value.error == null)
					{
						Globals.TraceCategoryMessage(LogCat.DIGA, "download finished for " + m_adresources[download.Key].ResourceUrl, null);
						AdContentItem a = m_adresources[download.Key];
						if (download.Value.texture == null)
						{
							Globals.ReportErrorCategory(LogCat.DIGA, "could not create texture from downloaded ad image data", null);
							// The key is already queued for removal, so skipping here only drops
							// the texture.
							continue;
						}
						a.Texture = download.Value.texture;
						ControlNode.RaiseEventFromRoot(new AdContentMessage(a), true);
						Globals.TraceCategoryMessage(LogCat.DIGA, "ad texture " + a.ResourceUrl + ", resourceId = " + a.ResourceId, null);
					}
					else
					{
						Globals.ReportErrorCategory(LogCat.DIGA, "download failed for " + m_adresources[download.Key].ResourceUrl + ", error = " + download.Value.error, null);
					}
				}
			}
			foreach (int item in list)
			{
				Globals.LogCategoryTrace(LogCat.DIGA, "removing locationId " + item + " from downloads");
				m_downloads.Remove(item);
			}
		}

		/// <summary>
		/// A URL starting with http is downloaded asynchronously, at most one request per location
		/// and only while no texture is set. Any other URL is loaded synchronously as an asset
		/// name: through the asset bundle manager on standalone, or through the platform loader
		/// with Assets/ prefixed, so ads/a.png becomes Assets/ads/a.png.
		/// </summary>
		public void StartDownloads()
		{
			Globals.LogCategoryTrace(LogCat.DIGA, "starting download for " + m_adresources.Count + " ad textures");
			foreach (KeyValuePair<int, AdContentItem> adresource in m_adresources)
			{
				if (adresource.Value.ResourceUrl.StartsWith("http") || adresource.Value.ResourceUrl.StartsWith("https"))
				{
					if (!m_downloads.ContainsKey(adresource.Value.LocationId) && adresource.Value.Texture == null)
					{
						Globals.LogCategoryTrace(LogCat.DIGA, "starting download of " + adresource.Value.ResourceUrl);
						WWW value = new WWW(adresource.Value.ResourceUrl);
						m_downloads.Add(adresource.Value.LocationId, value);
					}
					else
					{
						Globals.LogCategoryTrace(LogCat.DIGA, "download for " + adresource.Value.ResourceUrl + " already sceduled");
					}
					continue;
				}
				Texture2D texture2D;
				if (PlatformSupport.IsStandalone())
				{
					Globals.TraceCategoryMessage(LogCat.DIGA, "loading through assetbundlemanager", null);
					texture2D = AssetBundleManager.LoadBundledAsset(null, adresource.Value.ResourceUrl, true) as Texture2D;
				}
				else
				{
					Globals.TraceCategoryMessage(LogCat.DIGA, "loading platformspecific", null);
					texture2D = PlatformSupport.LoadPlatformAsset("Assets/" + adresource.Value.ResourceUrl) as Texture2D;
				}
				if (texture2D != null)
				{
					adresource.Value.Texture = texture2D;
					Globals.TraceCategoryMessage(LogCat.DIGA, "loaded offline texture " + adresource.Value.ResourceUrl + " resourceId = " + adresource.Value.ResourceId, null);
					ControlNode.RaiseEventFromRoot(new AdContentMessage(adresource.Value), true);
				}
				else
				{
					Globals.ReportErrorCategory(LogCat.DIGA, "could not load texture " + adresource.Value.ResourceUrl, null);
				}
			}
		}

		/// <summary>
		/// Hashes the texture's RGB bytes, alpha dropped, with DigestUtil and packs the first four
		/// digest bytes little-endian into an int. Example: digest bytes 01 02 03 04 give
		/// 0x04030201, and bytes 04 03 02 81 give a negative int because 0x81 lands in the top
		/// byte.
		/// </summary>
		private int ToIdFromBytes(Texture2D texture)
		{
			Color32[] pixels = texture.GetPixels32(0);
			byte[] array = new byte[pixels.Length * 3];
			for (int i = 0; i < pixels.Length; i++)
			{
				array[i * 3] = pixels[i].r;
				array[i * 3 + 1] = pixels[i].g;
				array[i * 3 + 2] = pixels[i].b;
			}
			byte[] value;
			DigestUtil.ComputeDigestAlt(out value, array, array.Length);
			uint num = (uint)(((value[0] & 0xFF) | (value[1] & 0xFF) << 8 | (value[2] & 0xFF) << 16) | (value[3] & 0xFF) << 24);
			return (int)num;
		}

		/// <summary>
		/// Replaces all items with those parsed from configText; empty text leaves none. Malformed
		/// XML throws from LoadXml.
		/// </summary>
		public void LoadContents(string configText)
		{
			m_adresources = new Dictionary<int, AdContentItem>();
			GameArgumentsBase gameArgumentsBase = State.EnsureRoot<GameArgumentsBase>();
			if (configText.Length == 0)
			{
				Globals.WarnCategoryMessage(LogCat.DIGA, "adcontents string is empty, no configuration loaded", null);
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, DTDs and external entities referenced by the config are not
			// fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(configText);
			XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("AdContent");
			foreach (XmlNode item in elementsByTagName)
			{
				XmlAttributeCollection attributes = item.Attributes;
				if (attributes == null)
				{
					Globals.WarnMessage("AdContent attributes are null", null);
					continue;
				}
				XmlAttribute xmlAttribute = attributes["edition"];
				XmlAttribute xmlAttribute2 = attributes["locationid"];
				XmlAttribute xmlAttribute3 = attributes["resourceurl"];
				XmlAttribute xmlAttribute4 = attributes["clickurl"];
				XmlAttribute xmlAttribute5 = attributes["resourceid"];
				AdContentItem adContentItem = new AdContentItem();
				// An edition attribute filters only when present and non-empty: edition A in a
				// build whose edition id is B is skipped, while a missing or empty edition applies
				// to every edition.
				if (xmlAttribute != null && !xmlAttribute.InnerText.Equals(gameArgumentsBase.Edition.Id) && xmlAttribute.InnerText.Length > 0)
				{
					Globals.TraceCategoryMessage(LogCat.DIGA, "ignoring adcontent for edition " + xmlAttribute.InnerText, null);
					continue;
				}
				if (xmlAttribute3 == null || xmlAttribute3.InnerText.Length == 0)
				{
					Globals.ReportErrorCategory(LogCat.DIGA, "could not parse adcontent, URL is missing", null);
					continue;
				}
				adContentItem.ResourceUrl = xmlAttribute3.InnerText;
				int result;
				// locationid and resourceid must both parse as int or the element is skipped;
				// clickurl is optional and defaults to an empty string.
				if (xmlAttribute2 == null || !int.TryParse(xmlAttribute2.InnerText, out result))
				{
					Globals.ReportErrorCategory(LogCat.DIGA, "could not parse adcontent, locationId is missing for " + adContentItem.ResourceUrl, null);
					continue;
				}
				int result2 = 0;
				if (xmlAttribute5 == null || !int.TryParse(xmlAttribute5.InnerText, out result2))
				{
					Globals.ReportErrorCategory(LogCat.DIGA, "could not parse adcontent, resourceId is missing for " + adContentItem.ResourceUrl, null);
					continue;
				}
				adContentItem.LocationId = result;
				adContentItem.ResourceUrl = xmlAttribute3.InnerText;
				adContentItem.ResourceId = result2;
				adContentItem.ClickUrl = (xmlAttribute4 != null) ? xmlAttribute4.InnerText : string.Empty;
				adContentItem.ViewCount = 0;
				adContentItem.ClickCount = 0;
				Globals.TraceCategoryMessage(LogCat.DIGA, "created AdContent Item location=" + adContentItem.LocationId + ", resourceUrl=" + adContentItem.ResourceUrl + ", resourceId=" + adContentItem.ResourceId + ", clickUrl=" + adContentItem.ClickUrl, null);
				// A repeated location id makes Dictionary.Add throw ArgumentException, which ends
				// the parse.
				m_adresources.Add(adContentItem.LocationId, adContentItem);
			}
		}
	}
}
