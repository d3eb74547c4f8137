/*
 * Splits the tracks available for the user's current game type into pages and offers lookups over
 * them. The constructor runs BuildPages, which finds the swipe-content and page-template canvases
 * under the owner state's root control and counts the CanvasTrack slots in the template. It then
 * creates one TrackPage per group of up to that many tracks and attaches each page canvas to the
 * swipe content. The other methods walk the resulting pages list to find pages and tracks,
 * position pages and refresh track views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Appearances {
	public partial class TrackCatalog {
		protected Action<TrackItem> trackSelected;
		protected Canvas pageCanvas;
		protected Canvas swipeContent;
		private bool isActive;
		protected List<TrackPage> pages;
		protected Control menuControl;
		protected State ownerState;

		/// <summary>
		/// Pages are built at once, so the menu layout must already be the state's root control
		/// when this runs.
		/// </summary>
		public TrackCatalog(State state, Action<TrackItem> onTrackSelected)
		{
			this.trackSelected = onTrackSelected;
			this.ownerState = state;
			this.menuControl = (Control) state.RootControl;
			this.BuildPages();
		}

		public bool IsActive
		{
			get { return this.isActive; }
		}

		public int PageCount
		{
			get { return this.pages.Count; }
		}

		/// <summary>
		/// Subclass hook: each page gets pageCanvas as its template, so BuildPages sets pageCanvas
		/// before the loop calls this.
		/// </summary>
		protected virtual TrackPage CreatePage(int index, List<XmlAppTrack> tracks)
		{
			return new TrackPage(this.ownerState, this.pageCanvas, index, tracks, this.trackSelected);
		}

		public void BuildPages()
		{
			this.swipeContent = this.menuControl.GetControlById<Canvas>("CanvasSwipeContent");
			Canvas canvas = this.menuControl.GetControlById<Canvas>("CanvasPage");
			if (this.swipeContent == null || canvas == null)
			{
				Globals.ReportErrorCategory(LogCat.MENU, "TrackCatalog: necessary CanvasSwipeContent or CanvasPage not found", null);
			}
			XmlGameEdition xmlGameEdition = (XmlGameEdition)State.EnsureRoot<GameArgumentsBase>().Edition;
			XmlGameUserConfig xmlGameUserConfig = State.EnsureRoot<UserConfigManager>().Config as XmlGameUserConfig;
			this.pageCanvas = canvas;
			this.pages = new List<TrackPage>();
			// Tracks come from the game edition, filtered by the game type held in the user
			// config.
			List<XmlAppTrack> list = (from Track in xmlGameEdition.GetTracksByGameType(xmlGameUserConfig.GameType)
			select Track).ToList<XmlAppTrack>();
			List<Canvas> list2 = this.pageCanvas.FindControlsByIdPrefix<Canvas>("CanvasTrack");
			int num = list2.Count;
			// The page count rounds up. With 7 tracks and 3 slots per page this is ceil(2.33) = 3
			// pages.
			int num2 = (int)Mathf.Ceil((float)list.Count / (float)num);
			for (int i = 0; i < num2; i++)
			{
				// Each pass takes up to one page's worth from the front of the remaining list and
				// then removes it, so in the example the pages get 3, 3 and 1 tracks.
				int count = Math.Min(num, list.Count);
				List<XmlAppTrack> list3 = list.GetRange(0, count);
				TrackPage item = this.CreatePage(i, list3);
				list.RemoveRange(0, count);
				this.swipeContent.AddChild((Control)item.Canvas);
				this.pages.Add(item);
			}
		}

		public TrackPage GetPageForTrack(TrackItem track)
		{
			return this.GetPageByName(track.TrackName);
		}

		public TrackPage GetPage(int index)
		{
			// An index at or above the page count returns null instead of throwing.
			if (index < this.pages.Count)
			{
				return this.pages[index];
			}
			return null;
		}

		public TrackPage GetPageByName(string name)
		{
			TrackNameFilter filter;

			// The filter keeps the name so that Find returns the first page holding an item whose
			// name equals it exactly (case-sensitive), or null.
			name = (filter = new TrackNameFilter()).trackName = name;
			return this.pages.Find(new Predicate<TrackPage>(filter.PageContainsTrack));
		}

		public TrackPage GetFirstPage()
		{
			return this.pages[0];
		}

		public TrackItem GetFirstTrack()
		{
			if (this.pages.Count > 0)
			{
				return this.pages[0].TrackItems[0];
			}
			return null;
		}

		public List<TrackItem> GetAllTracks()
		{
			List<TrackItem> list = new List<TrackItem>();
			foreach (TrackPage current in this.pages)
			{
				list.AddRange(current.TrackItems);
			}
			return list;
		}

		/// <summary>
		/// Page i is placed at its current x plus i page widths, so the pages line up side by side.
		/// </summary>
		public void RefreshPageIndices()
		{
			if (this.pages.Count == 0)
			{
				return;
			}
			for (int i = 0; i < this.pages.Count; i++)
			{
				this.pages[i].PositionPage(i);
			}
		}

		public virtual void UpdatePagesIfActive()
		{
			if (!this.isActive)
			{
				return;
			}
			for (int i = 0; i < this.pages.Count; i++)
			{
				this.pages[i].Reset();
			}
		}

		public void RefreshAllTracks()
		{
			// Flattens the track items of every page, in page order, and refreshes each view.
			foreach (TrackItem current in (from Catalog in this.pages
			from Track in Catalog.TrackItems
			select Track))
			{
				current.RefreshView();
			}
		}

		private sealed class TrackNameFilter
		{
			internal string trackName;

			public bool PageContainsTrack(TrackPage page)
			{
				return page.TrackItems.Find((TrackItem item) => item.TrackName.Equals(trackName)) != null;
			}

			public bool IsNamedTrack(TrackItem item)
			{
				return item.TrackName.Equals(trackName);
			}
		}
	}
}
