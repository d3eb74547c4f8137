using System.Collections;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

public partial class StateGameMenuModeSelection
{
	/// <summary>
	/// Fills the pages with the edition's game types (one page a frame, a mode on each of a page's
	/// CanvasMode panels) and shows them; then swipes to the configured mode
	/// </summary>
	private IEnumerator populatePages()
	{
		// Works on a copy, so consuming types leaves GameTypes whole.
		List<GameType> remainingTypes = new List<GameType>(this.GameTypes);
		foreach (Canvas page in this.pageCanvases)
		{
			foreach (Canvas panel in page.FindControlsByIdPrefix<Canvas>("CanvasMode"))
			{
				this.addModeEntry(page, panel, ref remainingTypes);
			}
			page.Visible = true;
			// One page per frame; reloadSwipe runs only after every entry exists.
			yield return null;
		}
		this.reloadSwipe();
	}
}
