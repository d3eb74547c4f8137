/*
 * Holds a ski tuning (carve, grip, speed) tied to one game mode, track and weather, kept in the
 * current profile's settings as a "carve-grip-speed" string under the key mode+track+weather. A
 * tuning is valid when all three values are non-negative and sum to at most 100. The profile
 * constructor falls back to a preset when no entry exists or the stored values fail that check.
 * Encrypt and Decrypt turn a tuning into an encrypted string and back through protobuf
 * serialization.
 */
using System;
using System.IO;
using System.Text;
using ProtoBuf;
using ProtoBuf.Meta;
using Core;

namespace RaceControls
{
	[global::ProtoBuf.ProtoContract]
	public class SkiSettings
	{
		[global::ProtoBuf.ProtoMember(1)]
		public int carve;

		[global::ProtoBuf.ProtoMember(2)]
		public int grip;

		[global::ProtoBuf.ProtoMember(3)]
		public int speed;

		[global::ProtoBuf.ProtoMember(4)]
		public string track;

		[global::ProtoBuf.ProtoMember(5)]
		public Magic.Game.Common.User.Weather weather;

		[global::ProtoBuf.ProtoMember(6)]
		public Magic.Game.Common.User.GameMode gameMode;

		[global::ProtoBuf.ProtoMember(7)]
		public string control;

		public SkiSettings()
		{
		}

		/// <summary>
		/// True for carve 50 or more; of the presets only BEGINNER, at 70, qualifies.
		/// </summary>
		public bool HasStrongCarve()
		{
			return this.carve >= 50;
		}

		public SkiSettings(SkiSettings other)
		{
			this.gameMode = other.gameMode;
			this.track = other.track;
			this.weather = other.weather;
			this.carve = other.carve;
			this.grip = other.grip;
			this.speed = other.speed;
			this.control = other.control;
		}

		/// <summary>
		/// Compares everything but control, so tunings that differ only in control scheme still
		/// match.
		/// </summary>
		public bool MatchesSettings(SkiSettings other)
		{
			return this.gameMode == other.gameMode && this.track == other.track && this.weather == other.weather && this.carve == other.carve && this.grip == other.grip && this.speed == other.speed;
		}

		public override string ToString()
		{
			return this.carve + " - " + this.grip + " - " + this.speed + " track = " + this.track + " weather = " + this.weather + " gameMode = " + this.gameMode;
		}

		public SkiSettings(Magic.Game.Common.User.GameMode gameMode, string track, Magic.Game.Common.User.Weather weather, SkiSettings.Preset preset)
		{
			this.gameMode = gameMode;
			this.track = track;
			this.weather = weather;
			this.ApplyPreset(preset);
		}

		/// <summary>
		/// Example: GameMode.DEFAULT, track "T1" and Weather.SUN look up key "DEFAULTT1SUN", and a
		/// stored "70-15-15" yields carve 70, grip 15 and speed 15. A value that does not split
		/// into exactly three parts leaves all three at 0, which still passes validation.
		/// </summary>
		public SkiSettings(Magic.Game.Common.User.GameMode gameMode, string track, Magic.Game.Common.User.Weather weather)
		{
			this.gameMode = gameMode;
			this.track = track;
			this.weather = weather;
			global::XmlDictionary<string> settings = State.EnsureRoot<global::ProfileManager>().CurrentProfile.Settings;
			string text;
			string key = gameMode.ToString() + track + weather.ToString();
			if (settings.TryGetValue(key, out text))
			{
				string[] array = text.Split(new char[] { '-' });
				if (array.Length == 3)
				{
					this.carve = Globals.ParseInt(array[0], -1, 10);
					this.grip = Globals.ParseInt(array[1], -1, 10);
					this.speed = Globals.ParseInt(array[2], -1, 10);
				}
				// The check uses the mode, track and weather assigned just above, so only the
				// values can fail here.
				if (!this.IsValidFor(this.gameMode, this.track, this.weather))
				{
					Globals.LogCategoryTrace(LogCat.PHYSICS, "ski settings not valid, resetting to default");
					this.ResetToPreset();
				}
			}
			else
			{
				this.ResetToPreset();
			}
		}

		/// <summary>
		/// Both checks always run, so each failure gets reported; the result is true only when the
		/// identity matches and the values are valid.
		/// </summary>
		public bool IsValidFor(global::Magic.Game.Common.User.GameMode mode, string trackName, global::Magic.Game.Common.User.Weather weatherKind)
		{
			bool flag = mode == this.gameMode && trackName == this.track && weatherKind == this.weather;
			bool flag2 = this.HasValidValues();
			if (!flag)
			{
				Globals.ReportError("SkiSettings IsValid(): track is not ok", null);
				Globals.ReportError(string.Concat(new object[]
				{
					"skisettings track = ",
					this.track,
					" weather = ",
					this.weather,
					" gameMode = ",
					this.gameMode
				}), null);
				Globals.ReportError(string.Concat(new object[]
				{
					"compared to track = ",
					trackName,
					" weather = ",
					weatherKind,
					" gameMode = ",
					mode
				}), null);
			}
			if (!flag2)
			{
				Globals.ReportError(string.Concat(new string[]
				{
					"SkiSettings IsValid(): ",
					this.carve.ToString(),
					"-",
					this.grip.ToString(),
					"-",
					this.speed.ToString(),
					" is not a valid ski"
				}), null);
			}
			return flag2 && flag;
		}

		/// <summary>
		/// Extreme ice mode gets its own preset; every other mode gets BEGINNER.
		/// </summary>
		public void ResetToPreset()
		{
			if (this.gameMode == global::Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE)
			{
				this.ApplyPreset(SkiSettings.Preset.MM_EXTREMEICE);
			}
			else
			{
				this.ApplyPreset(SkiSettings.Preset.BEGINNER);
			}
		}

		/// <summary>
		/// Writes under the same key form the profile constructor reads, then saves the whole
		/// profile.
		/// </summary>
		public void SaveSettings()
		{
			global::XmlDictionary<string> settings = global::State.EnsureRoot<global::ProfileManager>().CurrentProfile.Settings;
			string text = this.gameMode + this.track + this.weather;
			string text2 = string.Concat(new object[]
			{
				this.carve,
				"-",
				this.grip,
				"-",
				this.speed
			});
			settings[text] = text2;
			global::State.EnsureRoot<global::ProfileManager>().save();
		}

		/// <summary>
		/// Every preset sums to exactly 100, the most HasValidValues allows. A value not listed
		/// leaves the fields unchanged.
		/// </summary>
		public void ApplyPreset(SkiSettings.Preset preset)
		{
			switch (preset)
			{
			case SkiSettings.Preset.ALLROUND:
				this.carve = 33;
				this.grip = 33;
				this.speed = 34;
				break;
			case SkiSettings.Preset.BEGINNER:
				this.carve = 70;
				this.grip = 15;
				this.speed = 15;
				break;
			case SkiSettings.Preset.CLASSIC:
				this.carve = 35;
				this.grip = 50;
				this.speed = 15;
				break;
			case SkiSettings.Preset.EXTREME:
				this.carve = 25;
				this.grip = 15;
				this.speed = 60;
				break;
			case SkiSettings.Preset.MM_EXTREMEICE:
				this.carve = 25;
				this.grip = 75;
				this.speed = 0;
				break;
			}
		}

		public int TotalGrip()
		{
			return this.carve + this.grip + this.speed;
		}

		private bool HasValidValues()
		{
			return this.carve >= 0 && this.grip >= 0 && this.speed >= 0 && this.TotalGrip() <= 100;
		}

		/// <summary>
		/// A null argument returns an empty string without encrypting. If serialization throws, the
		/// exception is reported and the empty text is still passed on for encryption.
		/// </summary>
		public static string Encrypt(SkiSettings settings)
		{
			string text = string.Empty;
			if (settings == null)
			{
				Globals.ReportError("Ski settings is null to be encrypted", null);
				return string.Empty;
			}
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					RuntimeTypeModel.Default.Serialize(memoryStream, settings);
					text = Encoding.UTF8.GetString(memoryStream.ToArray());
				}
			}
			catch (global::System.Exception ex)
			{
				Globals.ReportException("skiSettings Serialization failed", ex, null);
			}
			return Globals.EncryptUtf8String(text);
		}

		/// <summary>
		/// Decodes base64, decrypts the bytes and deserializes them. Null or empty input, or bytes
		/// that don't deserialize, are reported and replaced by a BEGINNER tuning for
		/// GameMode.DEFAULT, an empty track and Weather.SUN.
		/// </summary>
		public static SkiSettings Decrypt(string data)
		{
			SkiSettings settings = null;
			if (!string.IsNullOrEmpty(data))
			{
				byte[] array = global::System.Convert.FromBase64String(data);
				byte[] array3 = null;
				global::Core.Cipher cipher = new global::Core.Cipher(new byte[24]); // key placeholder
				array3 = cipher.DecryptBytes(array, 0);
				settings = SkiSettings.FromBytes<SkiSettings>(array3);
			}
			if (settings == null)
			{
				Globals.ReportError("Decrypting Ski-Settings failed in RaceGameData.", null);
				return new SkiSettings(global::Magic.Game.Common.User.GameMode.DEFAULT, string.Empty, global::Magic.Game.Common.User.Weather.SUN, SkiSettings.Preset.BEGINNER);
			}
			return settings;
		}

		/// <summary>
		/// Returns null for null input, for bytes protobuf-net can't read (after a warning), and
		/// when the result isn't a T.
		/// </summary>
		private static T FromBytes<T>(byte[] data) where T : class
		{
			SkiSettings settings;
			if (data == null)
			{
				return null;
			}
			try
			{
				MemoryStream memoryStream = new MemoryStream(data);
				settings = (SkiSettings)RuntimeTypeModel.Default.Deserialize(memoryStream, null, typeof(T));
			}
			catch (global::System.Exception ex)
			{
				Globals.WarnMessage(ex.Message, null);
				return null;
			}
			T result = settings as T;
			if (result == null)
			{
				Globals.WarnMessage("CreateFromString failed.SkiSettings", null);
				return null;
			}
			return result;
		}

		[ObfuscatorSkipType]
		public enum Preset
		{
			BEGINNER,
			CLASSIC,
			EXTREME,
			ALLROUND,
			MM_EXTREMEICE
		}
	}
}
