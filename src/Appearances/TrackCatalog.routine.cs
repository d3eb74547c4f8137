using System;
using System.Collections;

namespace Appearances {
	public partial class TrackCatalog {
		/// <summary>
		/// Binds the track items page by page (one page a frame) and shows each page; then the catalog
		/// is active and the given action runs.
		/// </summary>
		public IEnumerator Routine(Action onReady)
		{
			foreach (TrackPage page in this.pages)
			{
				page.BindTrackItems();
				page.Canvas.Visible = true;
				yield return null;
			}
			// Set only after every page is bound. onReady must not be null.
			this.isActive = true;
			onReady();
		}
	}
}
