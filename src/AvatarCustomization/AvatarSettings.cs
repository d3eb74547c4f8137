/*
 * Stores avatar appearance choices as strings in the current profile's settings dictionary, keyed
 * by the feature id name, and invents a random value for any key not yet stored. One lazily
 * created instance holds per-edition counts, read once from the game edition, which LoadFeatures
 * passes as the random range for each feature. Every write goes through SetValue, which marks the
 * settings as not saved online only when the stored string actually changes. Colors are stored
 * through XmlProfile's string conversion and generated in HSB space with capped brightness.
 */
using System;
using UnityEngine;
using Magic.Game.Common.Profile;

namespace AvatarCustomization
{
	public class AvatarSettings
	{
		private static AvatarSettings instance;

		private System.Random random = new System.Random();

		/// <summary>
		/// Per-feature counts used as the exclusive upper bound of a random pick; a count of 1
		/// always yields 0.
		/// </summary>
		private Appearances.AvatarAppearance defaults = new Appearances.AvatarAppearance();

		private AvatarSettings()
		{
			// Runs on the first GetInstance call; the direct cast throws if the edition is not an
			// XmlGameEdition.
			XmlGameEdition _edition = ( XmlGameEdition )State.EnsureRoot<GameArgumentsBase>().Edition;

			if ( _edition.FreeAvatarItems != null )
			{
				this.defaults.Dress = _edition.FreeAvatarItems.DressCount;
				this.defaults.Helmet = _edition.FreeAvatarItems.HelmetCount;

				this.defaults.Boots = _edition.FreeAvatarItems.BootsCount;
				this.defaults.Gloves = _edition.FreeAvatarItems.GlovesCount;
				this.defaults.SkiDesign = _edition.FreeAvatarItems.SkisCount;
				this.defaults.Bindings = _edition.FreeAvatarItems.BindingsCount;
				this.defaults.PlayerModel = _edition.FreeAvatarItems.GenderCount;
				this.defaults.SkinTone = _edition.FreeAvatarItems.SkinToneCount;

				this.defaults.SkiSticksBindings = _edition.FreeAvatarItems.SkiSticksBindingsCount;
				this.defaults.Goggles = _edition.FreeAvatarItems.GogglesCount;
			}
			else
			{
				// Without free-item counts every range here is 1, so first-time random picks for
				// these features all come out 0.
				this.defaults.Dress = 1;
				this.defaults.Helmet = 1;

				this.defaults.Boots = 1;
				this.defaults.Gloves = 1;
				this.defaults.SkiDesign = 1;
				this.defaults.Bindings = 1;
				this.defaults.PlayerModel = 1;
				this.defaults.SkinTone = 1;

				this.defaults.SkiSticksBindings = 1;
				this.defaults.Goggles = 1;
			}

			// Jersey and StartingNumber are set whatever the edition; used as a range, 99 gives
			// picks from 0 to 98.
			this.defaults.Jersey = 1;
			this.defaults.StartingNumber = 99;
		}

		public void SnapshotAvatar()
		{
			// The loaded appearance is thrown away; the call is made for its side effect of
			// storing a value for every feature key that has none.
			Appearances.AvatarAppearance _featuresDefault = new Appearances.AvatarAppearance();
			this.LoadFeatures( ref _featuresDefault, this.defaults );

			this.GetOrCreateColor( CustomAvatar.FeatureId.DressColor1.ToString( string.Empty ) );
			this.GetOrCreateColor( CustomAvatar.FeatureId.DressColor2.ToString(string.Empty ) );
		}

		public static AvatarSettings GetInstance()
		{
			if ( AvatarSettings.instance == null )
			{
				AvatarSettings.instance = new AvatarSettings();
			}

			return AvatarSettings.instance;
		}

		public UnityEngine.Color GetOrCreateColor( string key )
		{
			// A stored string that fails to parse leaves the result white and is not overwritten.
			XmlDictionary<string> customValues = State.EnsureRoot<ProfileManager>().CurrentProfile.Settings;

			UnityEngine.Color result = UnityEngine.Color.white;

			string val;
			if ( customValues.TryGetValue( key, out val ) )
			{
				try
				{
					result = XmlProfile.ColorFromString( val );
				}
				catch ( FormatException )
				{
				}
				catch ( OverflowException )
				{
				}
			}
			else
			{
				float hue = (float)this.random.NextDouble();
				float saturation = (float)this.random.NextDouble();
				// Example: a draw of 0.5 gives brightness 0.098 + 0.5 × 0.647 ≈ 0.42, while hue
				// and saturation use the full 0 to 1 range.
				float brightness = UnityEngine.Mathf.Lerp( 0.098f, 0.745f, (float)this.random.NextDouble() ); // makes the Color darker...

				result = new ColorPicking.HsbColor( hue, saturation, brightness ).ToUnityColor();
				// Persisting the new color makes every later call for this key return the same
				// color.
				this.SetColor( key, result );
			}

			return result;
		}

		public void SetColor( string key, UnityEngine.Color value )
		{
			this.SetValue( key, XmlProfile.ColorToString( value ) );
		}

		public int GetLocation()
		{
			return State.EnsureRoot<ProfileManager>().CurrentProfile.Player.Location;
		}

		public void SetLocation( int value )
		{
			XmlProfile xmlProfile = State.EnsureRoot<ProfileManager>().CurrentProfile;

			// Only a real change clears OnlineSaved, so setting the same location again leaves the
			// saved flag alone.
			if ( xmlProfile.Player.Location != value )
			{
				xmlProfile.Player.Location = value;
				xmlProfile.Player.OnlineSaved = false;
			}
		}

		private int GetOrCreateValue( string key, int max )
		{
			int random = 0;
			XmlDictionary<string> customValues = State.EnsureRoot<ProfileManager>().CurrentProfile.Settings;

			string val;
			if ( customValues.TryGetValue( key, out val ) )
			{
				try
				{
					// An unparsable or out-of-range stored string returns 0 and stays in the
					// profile unchanged.
					random = Int32.Parse( val );
				}
				catch ( FormatException )
				{
				}
				catch ( OverflowException )
				{
				}
			}
			else
			{
				// generate a random number since this key has no value yet
				random = (int)Mathf.Round( (float)this.random.NextDouble() * ( max - 1 ) );
				// Example: max 5 gives round(r × 4), so 0 to 4, with 0 and 4 half as likely as the
				// middle values; storing the pick makes it stick.
				this.SetValue( key, random.ToString() );
			}

			return random;
		}

		public void SetFeature( CustomAvatar.FeatureId feature, int value )
		{
			this.SetValue( feature.ToString(string.Empty ), String.Empty + value );
		}

		public int GetFeature( CustomAvatar.FeatureId feature )
		{
			// With a range of 1 a missing feature is always created as 0; LoadFeatures uses the
			// edition counts instead.
			return this.GetOrCreateValue( feature.ToString(string.Empty ), 1 );
		}

		private void SetValue( string key, string value )
		{
			XmlProfile xmlProfile = State.EnsureRoot<ProfileManager>().CurrentProfile;

			string val;
			if ( !xmlProfile.Settings.TryGetValue( key, out val ) || val != value )
			{
				xmlProfile.Settings[ key ] = value;
				xmlProfile.Settings.OnlineSaved = false;
			}
		}

		public void SaveFeatures( Appearances.AvatarAppearance features )
		{
			// Walks every id from Dress up to, but not including, Max; the two dress colors go
			// through the color string format and every other feature through its ToString.
			for ( CustomAvatar.FeatureId i = CustomAvatar.FeatureId.Dress; i < CustomAvatar.FeatureId.Max; i++ )
			{
				switch ( i )
				{
					case CustomAvatar.FeatureId.DressColor1:
					case CustomAvatar.FeatureId.DressColor2:
						this.SetColor( i.ToString(string.Empty ) , ( Color )features[ i ] );
						continue;
					default:
						this.SetValue( i.ToString(string.Empty ), features[ i ].ToString() );
						continue;
				}
			}
		}

		public void LoadFeatures( ref Appearances.AvatarAppearance _base, Appearances.AvatarAppearance _second )
		{
			for ( CustomAvatar.FeatureId i = CustomAvatar.FeatureId.Dress; i < CustomAvatar.FeatureId.Max; i++ )
			{
				switch ( i )
				{
					case CustomAvatar.FeatureId.DressColor1:
					case CustomAvatar.FeatureId.DressColor2:
						_base[ i ] = this.GetOrCreateColor( i.ToString(string.Empty ) );
						continue;
					default:
						// _second supplies the range only for keys not yet stored; stored values
						// are read back as they are, with no range check.
						_base[ i ] = this.GetOrCreateValue( i.ToString(string.Empty ), ( int )_second[ i ] );
						continue;
				}
			}
		}
	}
}
