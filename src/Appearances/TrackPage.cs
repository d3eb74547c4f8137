/*
 * Builds one page of track slots from a template canvas. The constructor clones the template,
 * hides and renames the copy, and pairs its CanvasTrack slots in order with the given tracks,
 * hiding any slot left over. Track items are created unbound, so BindTrackItems must run before
 * they can show data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Appearances {
	public class TrackPage {
		protected const float DefaultScale = 1f;
		protected Canvas pageCanvas;
		protected State owner;
		protected List<TrackItem> trackItems;
		protected float scale;

		public TrackPage(State state, Canvas template, int index, List<XmlAppTrack> tracks, Action<TrackItem> onTrackSelected)
		{
			this.owner = state;
			this.pageCanvas = (Canvas) template.Clone(true);
			this.pageCanvas.Visible = false;
			// The ids CanvasContent0, CanvasContent1 and so on tell the cloned pages apart.
			this.pageCanvas.SetId("CanvasContent" + index);
			List<Canvas> list = this.pageCanvas.FindControlsByIdPrefix<Canvas>("CanvasTrack");
			int num = 0;
			this.trackItems = new List<TrackItem>();
			foreach (Canvas current in list)
			{
				// With 3 slots and 1 track, the first slot gets the track and the other two are
				// hidden.
				if (num < tracks.Count)
				{
					TrackItem item = this.CreateTrackItem(current, tracks[num], onTrackSelected);
					this.trackItems.Add(item);
					num++;
				}
				else
				{
					current.Visible = false;
				}
			}
		}

		public Canvas Canvas
		{
			get { return this.pageCanvas; }
		}

		public List<TrackItem> TrackItems
		{
			get { return this.trackItems; }
		}

		public void BindTrackItems()
		{
			foreach (TrackItem current in this.trackItems)
			{
				current.BindControls();
			}
		}

		protected virtual TrackItem CreateTrackItem(Canvas canvas, XmlAppTrack track, Action<TrackItem> onTrackSelected)
		{
			return new TrackItem(this.owner, canvas, track, onTrackSelected);
		}

		public void PositionPage(int index)
		{
			// The offset is added to the current x. A page 800 wide at x 0 with index 2 moves to
			// 1600.
			this.pageCanvas.MoveToX(this.pageCanvas.GetBounds().x + this.pageCanvas.GetBounds().width*(float) index);
		}

		public void RefreshTrackItems()
		{
			foreach (TrackItem current in this.trackItems)
			{
				current.RefreshInfoPanel();
			}
		}

		public void Reset()
		{
		}
	}
}
