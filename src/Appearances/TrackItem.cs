/*
 * Drives one track slot on a page. It binds the slot canvas's controls, lets the user pick a
 * weather for the track and shows the personal best stored for the current game mode, track and
 * weather. The constructor only stores data. BindControls must run before any refresh, because it
 * looks up the labels and buttons and sets isLoaded, which RefreshInfoPanel checks. Weather
 * choices are written back to the user config per track. Play writes the track and weather into
 * the config before calling the selection callback.
 */
using System;
using System.Globalization;
using Magic;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Core;

namespace Appearances {
	public class TrackItem {
		public Button ButtonPlay;

		public Canvas Canvas;

		public Canvas CanvasWeatherSelection;

		protected Image ImageBg;

		protected Image ImageBgTitle;

		protected Image ImageTrack;

		protected Label LabelName;

		protected RadioButton ButtonIce;

		protected RadioButton ButtonSnow;

		protected RadioButton ButtonSun;

		public Canvas CanvasInfo;

		protected Label LabelTitle;

		protected Label LabelPB;

		protected Label LabelPBTime;

		public Button ButtonDelPB;

		protected XmlGameUserConfig userConfig;

		/// <summary>
		/// Becomes true at the end of BindControls. Until then RefreshInfoPanel does nothing and
		/// returns false.
		/// </summary>
		protected bool isLoaded;

		protected Action<TrackItem> selectionCallback;

		/// <summary>
		/// Holds 2, 3 or 4: 2 with ice, 3 with sun and 4 with snow, as set by the switch in
		/// BindControls and by the three click handlers. It is cast to Weather to build the
		/// translation and personal-best keys.
		/// </summary>
		private int selectedWeather;

		protected State ownerState;

		protected XmlAppTrack track;

		public TrackItem(State state, Canvas canvas, XmlAppTrack appTrack, Action<TrackItem> onSelected)
		{
			this.ownerState = state;
			this.track = appTrack;
			this.Canvas = canvas;
			this.isLoaded = false;
			this.selectionCallback = onSelected;
			// This is a direct cast, so a config of another type throws here.
			this.userConfig = (XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config;
		}

		public int TrackId
		{
			get { return this.track.Id; }
		}

		public string TrackName
		{
			get { return this.track.Name; }
		}

		public XmlTrackSetting TrackSetting
		{
			get { return this.track.Setting; }
		}

		public override string ToString()
		{
			return this.TrackName;
		}

		
		public virtual void BindControls()
		{
			// Every control below is looked up by id in the slot canvas, and the calls that follow
			// use them, so each one must exist in the slot layout.
			this.Canvas.Visible = true;
			this.ImageBg = this.Canvas.GetControlById<Image>("ImageBg");
			this.ImageBgTitle = this.Canvas.GetControlById<Image>("ImageBgTitle");
			this.LabelName = this.Canvas.GetControlById<Label>("LabelName");
			this.ImageTrack = this.Canvas.GetControlById<Image>("ImageTrack");
			this.ButtonPlay = this.Canvas.GetControlById<Button>("ButtonPlay");
			this.CanvasWeatherSelection = this.Canvas.GetControlById<Canvas>("CanvasWeatherSelection");
			this.CanvasInfo = this.Canvas.GetControlById<Canvas>("CanvasInfo");
			this.LabelTitle = this.Canvas.GetControlById<Label>("LabelTitle");
			this.LabelPB = this.Canvas.GetControlById<Label>("LabelPB");
			this.LabelPBTime = this.Canvas.GetControlById<Label>("LabelPBTime");
			this.ButtonDelPB = this.Canvas.GetControlById<Button>("ButtonDelPB");
			this.ButtonSun = this.Canvas.GetControlById<RadioButton>("RadioButtonSun");
			this.ButtonSnow = this.Canvas.GetControlById<RadioButton>("RadioButtonSnow");
			this.ButtonIce = this.Canvas.GetControlById<RadioButton>("RadioButtonIce");
			this.LabelPB.SetText(StringTable.Translate("LabelPB"));
			ButtonDelPB.OnClick = delPB;
			// make names global differentiator
			this.ButtonSun.SetId(this.ButtonSun.GetId() + this.TrackName);
			this.ButtonSnow.SetId(this.ButtonSnow.GetId() + this.TrackName);
			this.ButtonIce.SetId(this.ButtonIce.GetId() + this.TrackName);
			// Adding the track name to each group name keeps each track's three weather buttons in
			// a radio group of their own, apart from the other slots.
			this.ButtonSun.GroupName += this.TrackName;
			this.ButtonSnow.GroupName += this.TrackName;
			this.ButtonIce.GroupName += this.TrackName;

			this.ButtonSun.OnClick = OnSunClicked;
			this.ButtonSnow.OnClick = OnSnowClicked;
			this.ButtonIce.OnClick = OnIceClicked;
			// Falls back to sun when the config has no saved weather for this track name. An
			// unrecognised saved value also ends in the sun branch through default.
			Weather weather = Weather.SUN;
			if (userConfig.TrackWeather.Dictionary.ContainsKey(TrackName))
			{
				weather = (Weather) this.userConfig.TrackWeather[TrackName];
			}
			switch (weather)
			{
				case Weather.ICE:
					this.ButtonIce.SetSelected(true);
					this.selectedWeather = 2;
					break;
				case Weather.SNOW:
					this.ButtonSnow.SetSelected(true);
					this.selectedWeather = 4;
					break;
				case Weather.SUN:
				default:
					this.ButtonSun.SetSelected(true);
					this.selectedWeather = 3;
					break;
			}
			this.ButtonPlay.SetId("ButtonPlay" + TrackName);
			this.ButtonPlay.OnClick = this.OnPlayClicked;
			string n=StringTable.Translate(this.track.Name);
			this.LabelName.SetText(n);
			// The texture path uses UnityTrack when it is set and the track name otherwise. For
			// example, a track named X with no UnityTrack loads Gui/Textures/MapX.png.
			string value = (!string.IsNullOrEmpty(this.track.UnityTrack)) ? this.track.UnityTrack : this.track.Name;
			this.ImageTrack.SetTexture(AssetBundleManager.LoadBundledAsset(ownerState, "Gui/Textures/Map"+value+".png", true) as UnityEngine.Texture2D);

			this.isLoaded = true;
		}

		/// <summary>
		/// Uses the general ("g") date-time pattern of the culture built from the edition culture
		/// and the configured language.
		/// </summary>
		public static string FormatDate(DateTime date)
		{
			string language = State.EnsureRoot<UserConfigManager>().Config.Language;
			string culture = State.EnsureRoot<GameArgumentsBase>().Edition.Culture;
			CultureInfo t = LanguageCodes.GetCulture(culture, language);
			return date.ToString("g", t);
		}

		/// <summary>
		/// Example: 83456 ms is 83.456 s, giving 1 whole minute with 23.456 s left, so "1:23.456".
		/// Zero or a negative value gives the dashed placeholder.
		/// </summary>
		public static string ConvertTime(int milliseconds)
		{
			if (milliseconds <= 0)
			{
				return "-:--.---";
			}
			float num = (float)milliseconds/1000f;
			int num2 = (int)(num/60);
			num -= (float)(num2*60);
			return num2 + ":" + num.ToString("00.000");
		}

		/// <summary>
		/// ApplyRefresh and OnStatusChanged also reach RefreshInfoPanel, and OnStatusChanged also
		/// calls ShowPlayButton, so an override of either method runs several times per Refresh.
		/// </summary>
		public virtual void Refresh()
		{
			this.ApplyRefresh();
			this.ShowPlayButton();
			this.OnStatusChanged();
			this.RefreshInfoPanel();
		}

		public void ApplyRefresh()
		{
			this.RefreshView();
		}

		public bool IsLocked()
		{
			return false;
		}

		public bool IsUnlocked()
		{
			return true;
		}

		protected virtual void ShowPlayButton()
		{
			this.ButtonPlay.SetEnabled(true);
		}

		public virtual bool RefreshInfoPanel()
		{
			if (!this.isLoaded)
			{
				return false;
			}
			this.ShowPersonalBest();
			return true;
		}

		public virtual void OnStatusChanged()
		{
			this.ShowPlayButton();
			Globals.LogCategoryTrace(LogCat.TRACK_ACTIVATION, "UpdateTrackStatus, state of " + this.TrackName + " changed");
			this.RefreshInfoPanel();
		}

		public void RefreshView()
		{
			this.RefreshInfoPanel();
		}

		void ShowPersonalBest()
		{
			TrackItem t = this;
			this.LabelTitle.SetText(StringTable.Translate("StateMenuTrackSelection.InfoPractice.Title." + (Weather)selectedWeather));
			// The key joins game mode, track name and weather name, so each combination keeps its
			// own record. doDelete builds the same key.
			String key = userConfig.GameMode + t.TrackName + (Weather)selectedWeather;
			// Only element 5 of the stored list is shown. A value of 0 prints the placeholder and
			// disables the delete button.
			int value = (userConfig.get_PB(key)[5]);
			string strTime = ConvertTime(value);
			this.LabelPBTime.SetText(strTime);
			this.ButtonDelPB.SetEnabled((value==0?false:true));
		}

		public void doDelete()
		{
			TrackItem t = this;
			String key = userConfig.GameMode + t.TrackName + (Weather)selectedWeather;
			// Clearing stores an empty list under the key. The label and button are then set
			// directly rather than through ShowPersonalBest.
			userConfig.set_PB(key, new System.Collections.Generic.List<int>());
			string strTime = ConvertTime(0);
			this.LabelPBTime.SetText(strTime);
			this.ButtonDelPB.SetEnabled(false);

		}

		private void OnSunClicked(Button button)
		{
			// Saves the choice in the per-track weather map in the config at once, then redraws
			// the personal best for that weather.
			this.userConfig.TrackWeather[TrackName] = selectedWeather=3;
			ShowPersonalBest();
		}

		private void OnSnowClicked(Button button)
		{
			this.userConfig.TrackWeather[TrackName] = selectedWeather=4;
			ShowPersonalBest();
		}

		private void OnIceClicked(Button button)
		{
			this.userConfig.TrackWeather[TrackName] = selectedWeather=2;
			ShowPersonalBest();
		}

		/// <summary>
		/// The config already holds the chosen track and weather when the callback runs.
		/// </summary>
		private void OnPlayClicked(Button button)
		{
			this.userConfig.TrackName = TrackName;
			this.userConfig.Weather = selectedWeather;
			if (this.selectionCallback != null)
			{
				this.selectionCallback(this);
			}
		}

		private void delPB(Button button)
		{
			// Only opens the confirmation state with its translated prompt. This method does not
			// call doDelete itself.
			ownerState.AddSingletonNode<StateConfirm>().Text.SetText(StringTable.Translate("DeletePB"));
		}
	}
}
