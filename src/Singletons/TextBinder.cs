/*
 * Sets each Text control under Canvas whose id starts with "Text" to the translation of TextKey,
 * and reports whether any was found.
 */
namespace Singletons {

	using Magic.Gui.Unity.Controls;

	using Core;

	public class TextBinder {

		public string TextKey = null;
		public Control FallbackControl = null;
		public Control Canvas = null;

		public bool SetTexts() {
			bool hasBeenSet = false;

			if (this.Canvas != null) {
				var list = this.Canvas.FindControlsByIdPrefix<Text>("Text");
				foreach (Text label in list) {
					label.SetText(StringTable.Translate(this.TextKey));
					hasBeenSet = true;
				}
			}

			return hasBeenSet;
		}
	}
}
