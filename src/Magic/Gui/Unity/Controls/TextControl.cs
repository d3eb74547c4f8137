// TextControl class, contains text using font and size

using System.Linq;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;
using Core;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// Base for controls that draw text. ApplyTooltipRole reads font, alignment and colour settings
	/// from the control's XML node into a GUIStyle, and language changes and layout passes
	/// recompute the font size afterwards.
	/// </summary>
	public abstract class TextControl : Control
	{
		protected string fontFamily;

		protected int fontSize;

		/// <summary>
		/// Holds the XML font size, so handleLanguageChange can fall back to it when the current
		/// language has no override.
		/// </summary>
		private int m_iFontsizeOrig;

		/// <summary>
		/// Maps each two-character language code parsed from the fontSizeLang attribute to a size
		/// override.
		/// </summary>
		protected Dictionary<string, int> fontSizeByLanguage;

		protected XmlNode xmlNode;

		private string _label;

		protected string fontStyleName;

		protected string fontWeightName;

		protected float lineSpacing;
		
		protected float leftInset;
		
		protected float rightInset;

		protected float outlineWidth;

		protected Color textColor;

		protected bool scaleFont;

		protected TextControl( State state, XmlNode node, string style ) : base( state, node )
		{
			if ( node == null )
				return;
			this.styleName = style;
			this.xmlNode = node;
		}

		protected TextControl( TextControl source ) : base( source )
		{
		}

		public void SetFontSize( int size )
		{
			this.fontSize = size;
		}

		public int GetFontSize()
		{
			return this.fontSize;
		}

		public GUIStyle GetStyle()
		{
			return this.guiStyle;
		}

		public string GetText()
		{
			return this._label;
		}

		protected GUIStyle guiStyle;

        protected string styleName;

		public UnityEngine.Color GetTextColor()
		{
			return this.guiStyle.normal.textColor;
		}
		
		protected virtual string GetFontWeight()
		{
			return "normal";
		}

		public virtual Vector2 GetTextSize()
		{
			return Vector2.zero;
		}

		public void SetTextColor( Color c )
		{
			// One chained assignment sets the normal, active and hover text colours to the same
			// value.
			this.guiStyle.hover.textColor = ( this.guiStyle.active.textColor = ( this.guiStyle.normal.textColor = c ) );
		}

		public void SetFontStyle( UnityEngine.FontStyle fontStyle )
		{
			// Stores the style as weight and style names. When scaleFont is set, the GUIStyle's
			// fontStyle is left untouched and only the size is recomputed.
			GuiHelper.GetFontStyleNames( fontStyle, out this.fontWeightName, out this.fontStyleName );

			if ( scaleFont )
				ScaleFontToFit();
			else
			    this.guiStyle.fontStyle = fontStyle;
		}

		public virtual void SetText( string text )
		{
			// The label text is stored through SetId, which writes _label and not the control id.
			this.SetId( text );
		}

		public override void ApplyTooltipRole()
		{
			base.ApplyTooltipRole();
			
			// The named style is fetched before any attribute is read, and every setting below is
			// written into this GUIStyle.
			this.guiStyle = GuiHelper.GetNamedStyle( this.styleName );
			
			string str;
			string text;
			string rawAlignY;
			GuiReader.TryGetStringAttribute( this.xmlNode, "textAlign", out text, "left" );
			GuiReader.TryGetStringAttribute( this.xmlNode, "textAlignV", out rawAlignY, "top" );
			GuiReader.TryGetStringAttribute( this.xmlNode, "fontFamily", out this.fontFamily, "Ubuntu" );
			GuiReader.TryGetIntAttribute( this.xmlNode, "fontSize", out this.fontSize, 10 );
			string fonts;
			GuiReader.TryGetStringAttribute( this.xmlNode, "fontSizeLang", out fonts, string.Empty );
			GuiReader.TryGetStringAttribute( this.xmlNode, "fontWeight", out this.fontWeightName, this.GetFontWeight() );
			GuiReader.TryGetStringAttribute( this.xmlNode, "fontStyle", out this.fontStyleName, "normal" );
			GuiReader.TryGetBoolAttribute( this.xmlNode, "scaleFont", out this.scaleFont, false );
			GuiReader.TryGetStringAttribute( this.xmlNode, "color", out str, "#000000" );
			// Records the XML size before any language override is applied to fontSize.
			this.m_iFontsizeOrig = this.fontSize;
			this.fontSizeByLanguage = new Dictionary<string, int>();
			// Each match is a two-character code followed by a colon and the characters after it,
			// so "de:12" gives the pair de and 12.
			IEnumerable<Match> source = from Match m in Regex.Matches( fonts, "(\\w{2}):([-?\\d]*)" )
				select m;
			foreach ( GroupCollection gc in from m in source
			         select m.Groups ) {
				// The base fontSize is passed to ParseInt as its fallback. A language code that
				// appears twice makes Dictionary.Add throw.
				this.fontSizeByLanguage.Add( gc[1].Value, Globals.ParseInt( gc[2].Value, this.fontSize, 10 ) );
			}
			// Applies the current language's override, so from here on fontSize may differ from
			// the XML value.
			this.handleLanguageChange();
			string fa;
			// The horizontal value picks left, center or, for anything else, right. An unknown
			// vertical value leaves the style's alignment unchanged.
			switch ( rawAlignY ) {
			case "top":
				this.guiStyle.alignment = ( ( ! ( text == "left" ) ) ? ( ( ! ( text == "center" ) ) ? TextAnchor.UpperRight : TextAnchor.UpperCenter ) : TextAnchor.UpperLeft );
				break;
			case "middle":
				this.guiStyle.alignment = ( ( ! ( text == "left" ) ) ? ( ( ! ( text == "center" ) ) ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter ) : TextAnchor.MiddleLeft );
				break;
			case "bottom":
				this.guiStyle.alignment = ( ( ! ( text == "left" ) ) ? ( ( ! ( text == "center" ) ) ? TextAnchor.LowerRight : TextAnchor.LowerCenter ) : TextAnchor.LowerLeft );
				break;
			}
			if ( ! string.IsNullOrEmpty( this.fontFamily ) ) {
				// First tries a font asset for the exact weight and style variant, and if one is
				// found the GUIStyle fontStyle is reset to Normal. Otherwise it loads the plain
				// family and sets bold or italic through fontStyle.
				this.guiStyle.font = GuiHelper.LoadFontVariant( this.GetState(), this.fontFamily, this.fontWeightName, this.fontStyleName );
				if ( this.guiStyle.font != null )
					this.guiStyle.fontStyle = UnityEngine.FontStyle.Normal;
				else {
					this.guiStyle.font = GuiHelper.LoadFont( this.GetState(), this.fontFamily );
					if ( this.guiStyle.font == null )
						Globals.ReportErrorCategory( LogCat.GUI, string.Format( "Failed to get font '{0}' for label '{1}'", this.fontFamily, this.GetId() ), null );
					this.guiStyle.fontStyle = GuiHelper.ParseFontStyle( this.fontWeightName, this.fontStyleName );
				}
			}
			// Uses the size after the language adjustment.
			this.guiStyle.fontSize = this.fontSize;
			this.textColor = GuiHelper.ParseColor( str );
			this.SetTextColor( this.textColor );
			this.guiStyle.wordWrap = false;
			// In GUI debug mode, the raw "text" attribute, or failing that the "label" attribute,
			// replaces the label text.
			if ( Globals.GuiDebugTextEnabled() ) {
				GuiReader.TryGetStringAttribute( this.xmlNode, "text", out fa, string.Empty );
				if ( string.IsNullOrEmpty(fa) )
					GuiReader.TryGetStringAttribute( this.xmlNode, "label", out fa, string.Empty );
				if ( ! string.IsNullOrEmpty(fa) )
					this.SetId( fa );
			}
		}

		protected override void HandleEvent( object evt, ref bool evtHandled )
		{
			base.HandleEvent( evt, ref evtHandled );
			
			// A language switch can change both the per-language size and the text width, so the
			// size is looked up again and then rescaled.
			if ( evt is LanguageCodes.languageChange )
			{
				this.handleLanguageChange();
				this.ScaleFontToFit();
			}
		}
		
		protected override void OnLayout( int oldX, int oldY, bool changeRelativeCoords = false )
		{
			// The font is rescaled before the base layout runs.
			this.ScaleFontToFit();
			base.OnLayout( oldX, oldY, changeRelativeCoords );
		}

		public override void ApplyTooltip( bool updateTexts )
		{
			base.ApplyTooltip( updateTexts );
			
			// Retranslates when asked to, or when no label is set yet. The lookup tries the
			// qualified id, then the plain id, and otherwise keeps the current label.
			if ( updateTexts || string.IsNullOrEmpty( this.GetText() ) )
				this.SetId(
					StringTable.TranslateWithDefault( base.GetQualifiedId(), null )
					?? StringTable.TranslateWithDefault( this.GetId(), null )
					?? this.GetText()
				);
		}

		private void handleLanguageChange()
		{
			string language = StringTable.GetString( "language" );

			// Falls back to the original XML size when the language has no entry, so an override
			// from a previous language does not carry over.
			if ( fontSizeByLanguage.ContainsKey(language) )
				fontSize = fontSizeByLanguage[language];
			else
				fontSize = m_iFontsizeOrig;
		}

		public virtual void ScaleFontToFit()
		{
			// Nothing happens while needsInitialLayout is set.
			if ( scaleFont && ! needsInitialLayout )
			{
				// First scales the size by bounds width over clip width, then shrinks it again if
				// the measured text is wider than the bounds minus both insets. For example, size
				// 20 with bounds 100 and clip 200 gives 10, and a text measuring 120 against 80
				// available then floors 10*80/120 to 6.
				int iNewFontsize = (int)Mathf.Floor( ( this.fontSize * this.GetBounds().width / this.GetClipRect().width ) );
				this.guiStyle.fontSize = iNewFontsize;
					
				// Largest font fitting the size
				Vector2 s = this.GetTextSize();
				float maxx = GetBounds().width - rightInset - leftInset;
				if ( s.x > maxx )
					this.guiStyle.fontSize = (int)Mathf.Floor( iNewFontsize * maxx / s.x );
			}
		}

		protected void SetId( string label )
		{
			this._label = label;
		}
	}
}
