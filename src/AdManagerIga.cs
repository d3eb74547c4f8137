/*
 * Serves in-game ad textures, click URLs and view and click counters by location id for the
 * running edition. Activation sets up a ProfileManager2 for the current player's nickname and
 * names the Iga_<edition id> bundle. When a BundleLoadedMessage arrives, InitConfigs parses
 * Iga/<edition id>/AdContent.xml into the offline AdContents and starts its texture loads. Until
 * then, or for good if an Iga bundle failed, lookups return null or empty and counters do nothing.
 * Lookups prefer the online AdContents when it is set and fall back to the offline one, and Update
 * must keep being called so pending downloads receive their textures.
 */
using Ads;
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using System;
using Core;
using Geometry;
using UnityEngine;

public class AdManagerIga : State
{
	private const string kAdContentsFilename = "AdContent.xml";

	/// <summary>
	/// Switched to the current player in OnActivate; its profiles are disposed by OnPreUpdate,
	/// which OnDeactivate calls first.
	/// </summary>
	private ProfileManager2 m_igaTargetParams;

	/// <summary>
	/// Optional ad set that takes precedence over the offline one; every reader checks it for null
	/// before use.
	/// </summary>
	private AdContents m_adcontentsOnline;

	/// <summary>
	/// Built by InitConfigs, from an empty config when the XML cannot be read, so it is non-null
	/// whenever IsInitialized is true; readers dereference it without a null check.
	/// </summary>
	private AdContents m_adcontentsOffline;

	private string m_folderBasePath;

	/// <summary>
	/// Set when an Iga bundle fails to load; makes InitConfigs return early, so IsInitialized never
	/// becomes true.
	/// </summary>
	private bool m_blocked;

	private bool m_InitializationFinished;

	/// <summary>
	/// Set only by InitConfigs; gates every lookup, counter and Update call.
	/// </summary>
	public bool IsInitialized
	{
		get
		{
			return m_InitializationFinished;
		}
		private set
		{
			m_InitializationFinished = value;
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();
		Globals.TraceCategoryMessage(LogCat.DIGA, "initializing IGA AdManager", null);
		m_igaTargetParams = new ProfileManager2();
		Globals.TraceCategoryMessage(LogCat.DIGA, "loading bundle Iga_" + State.EnsureRoot<GameArgumentsBase>().Edition.Id, null);
		PrintTree("Iga_" + State.EnsureRoot<GameArgumentsBase>().Edition.Id);
		// Prefix for asset paths inside the bundle; InitConfigs appends AdContent.xml to it.
		m_folderBasePath = "Iga/" + State.EnsureRoot<GameArgumentsBase>().Edition.Id + "/";
		XmlProfile currentProfile = State.EnsureRoot<ProfileManager>().CurrentProfile;
		m_igaTargetParams.SwitchProfile(currentProfile.Player.Nickname, true);
	}

	protected override void OnBundleLoadFailed(string bundleName)
	{
		// Only names starting with Iga are absorbed here, so a missing ad bundle disables ads
		// instead of reaching the base failure handling; every other bundle goes to the base.
		if (bundleName.StartsWith("Iga"))
		{
			Globals.WarnMessage("no IGA bundle defined, could not initialize AdManager", null);
			StopLoadingBundle2(bundleName);
			m_blocked = true;
		}
		else
		{
			base.OnBundleLoadFailed(bundleName);
		}
	}

	/// <summary>
	/// Returns the online item's texture when that item exists and its texture is loaded, otherwise
	/// the offline item's, otherwise null. Example: an online item whose download has not finished
	/// still has a null Texture, so the offline texture for the same id is returned.
	/// </summary>
	public Texture2D GetChild(int adid)
	{
		if (!IsInitialized)
		{
			Globals.WarnCategoryMessage(LogCat.DIGA, "Error, acessing AdManagerIga before initialization has finished", null);
			return null;
		}
		Texture2D texture = null;
		if (m_adcontentsOnline != null)
		{
			AdContents.AdContentItem adContentItem = m_adcontentsOnline.GetContent(adid);
			if (adContentItem != null)
			{
				texture = adContentItem.Texture;
			}
			else
			{
				Globals.TraceCategoryMessage(LogCat.DIGA, "location id " + adid + " not defined in online AdContents.xml", null);
			}
		}
		if (texture == null)
		{
			AdContents.AdContentItem adContentItem2 = m_adcontentsOffline.GetContent(adid);
			if (adContentItem2 != null)
			{
				texture = adContentItem2.Texture;
				Globals.TraceCategoryMessage(LogCat.DIGA, "could not load online ad texture for locationid " + adid + ", using offline texture", null);
			}
			else
			{
				Globals.TraceCategoryMessage(LogCat.DIGA, "error, accessing ad location that is not defined in AdContents.xml: " + adid, null);
			}
		}
		if (texture == null)
		{
			Globals.TraceCategoryMessage(LogCat.DIGA, "could not load offline ad texture for locationid " + adid, null);
		}
		Globals.TraceCategoryMessage(LogCat.DIGA, "request for texture with adid " + adid + " succeeded", null);
		return texture;
	}

	/// <summary>
	/// Empty string for an unknown location, before initialization, or when the item's XML had no
	/// clickurl attribute.
	/// </summary>
	public string GetClickUrl(int locationId)
	{
		AdContents.AdContentItem adContentForUrlCount = GetAdContentForUrlCount(locationId);
		if (adContentForUrlCount != null)
		{
			return adContentForUrlCount.ClickUrl;
		}
		return string.Empty;
	}

	/// <summary>
	/// Chooses the same item GetChild takes its texture from: an online item counts only once its
	/// Texture is set, otherwise the offline item is used, so click URLs and counters follow the
	/// texture that GetChild returns.
	/// </summary>
	private AdContents.AdContentItem GetAdContentForUrlCount(int locationId)
	{
		if (!IsInitialized)
		{
			Globals.WarnCategoryMessage(LogCat.DIGA, "accessing AdManagerIga before initialization has finished", null);
			return null;
		}
		AdContents.AdContentItem adContentItem = null;
		if (m_adcontentsOnline != null)
		{
			adContentItem = m_adcontentsOnline.GetContent(locationId);
			if (adContentItem != null && adContentItem.Texture == null)
			{
				adContentItem = null;
			}
		}
		if (adContentItem == null)
		{
			adContentItem = m_adcontentsOffline.GetContent(locationId);
		}
		return adContentItem;
	}

	/// <summary>
	/// Unknown ids and calls before initialization only log; nothing is counted.
	/// </summary>
	public void CountView(int locationId)
	{
		AdContents.AdContentItem adContentForUrlCount = GetAdContentForUrlCount(locationId);
		if (adContentForUrlCount != null)
		{
			adContentForUrlCount.ViewCount++;
			Globals.TraceCategoryMessage(LogCat.DIGA, "CountView: counting view of location " + locationId, null);
		}
		else
		{
			Globals.TraceCategoryMessage(LogCat.DIGA, "CountView: location id " + locationId + " not found", null);
		}
	}

	public void CountClick(int locationId)
	{
		AdContents.AdContentItem adContentForUrlCount = GetAdContentForUrlCount(locationId);
		if (adContentForUrlCount != null)
		{
			adContentForUrlCount.ClickCount++;
			Globals.TraceCategoryMessage(LogCat.DIGA, "CountClick: counting click on location " + locationId, null);
		}
		else
		{
			Globals.TraceCategoryMessage(LogCat.DIGA, "CountClick: location id " + locationId + " not found", null);
		}
	}

	/// <summary>
	/// Offline stats come first, then online ones are appended; a location defined in both sets
	/// appears twice. The list is empty before initialization.
	/// </summary>
	public List<ProfileStats.LocationStats> GetChildrenOfType()
	{
		if (!IsInitialized)
		{
			Globals.WarnCategoryMessage(LogCat.DIGA, "error, accessing AdManagerIga before initialization finished", null);
			return new List<ProfileStats.LocationStats>();
		}
		List<ProfileStats.LocationStats> list = m_adcontentsOffline.GetStats();
		if (m_adcontentsOnline != null)
		{
			list.AddRange(m_adcontentsOnline.GetStats());
		}
		return list;
	}

	private Texture2D LoadOfflineTexture(string assetName)
	{
		return AssetBundleManager.LoadBundledAsset(this, assetName, true) as Texture2D;
	}

	/// <summary>
	/// Marks the manager initialized before loading, then reads &lt;base path&gt;AdContent.xml.
	/// Running again builds a new offline set, dropping its counters and loaded textures.
	/// </summary>
	private void InitConfigs()
	{
		if (m_blocked)
		{
			return;
		}
		IsInitialized = true;
		string assetNamePath = m_folderBasePath + "AdContent.xml";
		TextAsset textAsset = LoadConfigFile(assetNamePath);
		if (textAsset != null)
		{
			m_adcontentsOffline = new AdContents(textAsset.text);
			m_adcontentsOffline.StartDownloads();
		}
		else
		{
			Globals.WarnCategoryMessage(LogCat.DIGA, "local adcontents file '" + assetNamePath + "' could not be read", null);
			// An empty config keeps m_adcontentsOffline non-null for the unguarded dereferences in
			// the lookup, stats and Update methods.
			m_adcontentsOffline = new AdContents(string.Empty);
		}
	}

	public override void OnDeactivate()
	{
		OnPreUpdate();
		base.OnDeactivate();
	}

	public override void OnEvent(object arg, ref bool finish)
	{
		// Any BundleLoadedMessage triggers InitConfigs, not only one naming the Iga bundle; base
		// handling still runs for every event.
		if (arg is SpatialGrid.BundleLoadedMessage)
		{
			Globals.TraceCategoryMessage(LogCat.DIGA, "bundle finished loading, initializing configuration", null);
			InitConfigs();
		}
		base.OnEvent(arg, ref finish);
	}

	/// <summary>
	/// Zeros view and click counters in whichever ad sets exist; both are null-checked, so it also
	/// runs before initialization.
	/// </summary>
	public void CreateEditorProxy()
	{
		if (m_adcontentsOffline != null)
		{
			m_adcontentsOffline.ResetStats();
		}
		if (m_adcontentsOnline != null)
		{
			m_adcontentsOnline.ResetStats();
		}
	}

	public void OnPreUpdate()
	{
		Globals.TraceCategoryMessage(LogCat.DIGA, "clearing stored IGA data", null);
		m_igaTargetParams.DisposeProfiles();
	}

	public ProfileManager2 GetProfile()
	{
		return m_igaTargetParams;
	}

	/// <summary>
	/// Textures from http URLs are assigned only inside AdContents.Update, so this has to be called
	/// repeatedly for downloads to complete.
	/// </summary>
	public void Update()
	{
		if (IsInitialized)
		{
			m_adcontentsOffline.Update();
			if (m_adcontentsOnline != null)
			{
				m_adcontentsOnline.Update();
			}
		}
	}

	/// <summary>
	/// Passes no owner to the bundle manager, unlike LoadOfflineTexture, which passes this manager.
	/// </summary>
	private static TextAsset LoadConfigFile(string assetName)
	{
		Globals.TraceCategoryMessage(LogCat.DIGA, "loading textasset from " + assetName + " by assetbundlemanager", null);
		return AssetBundleManager.LoadBundledAsset(null, assetName, true) as TextAsset;
	}
}
