/*
 * Keeps one profile's advertisement location counters and per-race player statistics, and turns
 * them to and from a five-part comma-separated command string: name, registered flag, a Base64
 * location block, a Base64 player block and the player stats version. Location blocks are 4-byte
 * ints in reversed BitConverter order (version, count, four ints per entry), closed by a CRC32 of
 * the bytes before it. Player blocks are UTF-8 text of semicolon-separated PlayerStats records
 * joined by commas. Parse builds an instance through the private constructor and
 * InitFromCommandString, and returns null on any failure. AddPlayerStats and MergeLocationStats
 * fold new data into the two lists, merging entries with matching keys.
 */
using System.Collections.Generic;
using System.Linq;
using App.Serialization;
using Core;
using Magic.Game;
using Magic.Game.Common.User;

namespace Geometry
{
    /// <summary>
    /// Holds per user stats per profile.
    /// </summary>
    public class ProfileStats
    {
        /// <summary>
        /// Player stats version, appended to the command strings.
        /// </summary>
        public const int PlayerStatsVersion = 4;

        /// <summary>
        /// Location stats version. Used when serializing the location and resource ids.
        /// </summary>
        public const int DigaVersion = 10;

        /// <summary>
        /// Location blocks whose version is below this value go to the legacy decoder; it equals
        /// DigaVersion, so only version 10 passes the current decoder.
        /// </summary>
        public const int IgaSwitchVersion = 10;
        /// <summary>
        /// Version the legacy location decoder requires in the first four bytes of its block.
        /// </summary>
        public const int ProfileVersion = 4;

        /// <summary>
        /// Player profile name.
        /// </summary>
        protected string profileName;

        /// <summary>
        /// Player registered.
        /// </summary>
        protected bool isRegistered;

        /// <summary>
        /// List of advertisement resources of all ad types, which were clicked or viewed.
        /// </summary>
        protected List<LocationStats> locationStats = new List<LocationStats>();

        /// <summary>
        /// The ingame statistics of a player on this device.
        /// </summary>
        protected List<PlayerStats> playerStats = new List<PlayerStats>();

        /// <summary>
        /// Play ad value stored in new player stats entries.
        /// </summary>
        private int playAd;

        /// <summary>
        /// Default constructor for this class.
        /// </summary>
        private ProfileStats() { }

        /// <summary>
        /// Parameterized constructor.
        /// Initializes the object with its given username and the state if the player is registered.
        /// </summary>
        /// <param name="name">Name of the user.</param>
        /// <param name="registered">State if the player is registered.</param>
        public ProfileStats(string name, bool registered)
        {
            profileName = name;
            isRegistered = registered;
        }

        /// <summary>
        /// Play ad value passed to new player stats entries.
        /// </summary>
        public int PlayAd { get { return playAd; } set { playAd = value; } }

        /// <summary>
        /// Add session ingame statistics.
        /// </summary>
        public PlayerStats AddPlayerStats(int track, int tournament, int weather, GameMode gameMode, RaceType raceType, int time, int meters, int starts, int finishes, int laps, int topSpeed, int maxJumpDistance, int crashes, int replays)
        {
            // The new entry takes the current PlayAd value, so later changes to PlayAd affect only
            // entries created afterwards.
            var identity = new PlayerStats(track, tournament, weather, gameMode, raceType, time, meters, starts, finishes, laps, topSpeed, maxJumpDistance, crashes, replays, playAd);

            // At most one stored entry is merged, since the loop returns on its first match. When
            // a match exists, the returned object is the newly built entry holding only this
            // session's values, while the stored entry holds the running totals.
            foreach (PlayerStats found_this in playerStats.Where(stats => stats.IsSameKey(identity)))
            {
                found_this.MergeFrom(identity);
                return identity;
            }

            // No stored entry has the same track, tournament, weather, mode and race class, so the
            // new entry is stored as it is.
            playerStats.Add(identity);
            return identity;
        }

        /// <summary>
        /// Clear players statistics.
        /// </summary>
        public void Reset()
        {
            // PlayAd, the name and the registration flag are kept.
            playerStats.Clear();
            locationStats.Clear();
        }

        /// <summary>
        /// Create instance of this class from a string.
        /// </summary>
        public static ProfileStats Parse(string commandString)
        {
            // The private constructor leaves the name unset and both lists empty, so everything
            // comes from the string.
            ProfileStats new_instance = new ProfileStats();
            if (new_instance.InitFromCommandString(commandString)) return new_instance;

            // Any parse failure yields null instead of a partly loaded instance.
            return null;
        }

        /// <summary>
        /// Returns the player command string without the advertisement counters.
        /// </summary>
        public string ToCommandString()
        {
            // A name containing a comma splits into extra parts, and InitFromCommandString rejects
            // anything but exactly five.
            string str = profileName + ",";

            if (isRegistered)
            {
                Globals.TraceCategoryMessage(LogCat.DIGA, "player " + profileName + " is registered");
                str = str + "1,";
            }
            else
            {
                Globals.TraceCategoryMessage(LogCat.DIGA, "player " + profileName + " is not registered");
                str = str + "0,";
            }

            // The third part is a Base64 block holding only a CRC32 of zero bytes, so location
            // counters are left out of this string, although RemoveEmptyLocationStats still prunes
            // the list.
            str = str + EncodeEmptyStats() + ",";
            str = str + EncodePlayerStats() + ",";
            // The result has the form name,1,<location block>,<player block>,4.
            str = str + PlayerStatsVersion;

            return str;
        }

        /// <summary>
        /// Returns the player command string including the advertisement counters.
        /// </summary>
        public string ToCommandStringWithLocations()
        {
            string str = profileName + ",";

            if (isRegistered)
            {
                Globals.TraceCategoryMessage(LogCat.DIGA, "player " + profileName + " is registered");
                str = str + "1,";
            }
            else
            {
                Globals.TraceCategoryMessage(LogCat.DIGA, "player " + profileName + " is not registered");
                str = str + "0,";
            }

            // Same five-part layout as ToCommandString, but the third part carries the real
            // location records. For example, two entries give 8 header bytes, 32 record bytes and
            // 4 checksum bytes, 44 bytes before Base64.
            str = str + EncodeLocationStats() + ",";
            str = str + EncodePlayerStats() + ",";
            str = str + PlayerStatsVersion;
            return str;
        }

        /// <summary>
        /// Returns the player name.
        /// </summary>
        public string GetProfileName() { return profileName; }

        /// <summary>
        /// Returns true if there are per user per app stats for this profile.
        /// </summary>
        public bool HasStats() { return !(playerStats.Count == 0 && locationStats.Count == 0); }

        /// <summary>
        /// Unlike HasStats, only the location list counts here.
        /// </summary>
        public bool HasLocations() { return locationStats.Count > 0; }

        private void RemoveEmptyLocationStats()
        {
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // entry into position i.
            for (int i = 0; i < locationStats.Count; )
            {
                if (locationStats[i].ViewCount == 0 && locationStats[i].ClickCount == 0) locationStats.RemoveAt(i);
                else ++i;
            }
        }

        /// <summary>
        /// Checks the CRC32 and ProfileVersion of an older block and reads its element count for
        /// tracing, but adds no entries to locationStats; it returns true once both checks pass.
        /// </summary>
        private bool DecodeLegacyLocationStats(string encoded)
        {
            bool success = true;

            // FromBase64String throws FormatException on malformed text, and the exception is not
            // caught here.
            byte[] decoded = System.Convert.FromBase64String(encoded);
            // The last four bytes hold the stored checksum, so the decoded block must be at least
            // four bytes long.
            uint r_crc32 = (uint)ReadInt(decoded, decoded.Length - 4);

            Crc32 crc32 = new Crc32();
            // The checksum covers every byte except the trailing four.
            uint p_crc32 = crc32.ComputeHash(decoded, decoded.Length - 4);
            if (p_crc32 != r_crc32)
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "DecodeDigaData: crc32 does not match " + r_crc32 + " , " + p_crc32);
                return false;
            }

            int index = 0;

            int version = ReadInt(decoded, index);
            index += 4;
            if (version != ProfileVersion)
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "DecodeDigaData: version does not match");
                return false;
            }

            int size = ReadInt(decoded, index);
            index += 4;
            Globals.TraceCategoryMessage(LogCat.DIGA, "loading " + size + " elements for profile '" + profileName + "'");

            return success;
        }

        /// <summary>
        /// Mirror of FloatToBytes: it reverses the four bytes before BitConverter reads them.
        /// </summary>
        private float ReadFloat(byte[] bytes, int index)
        {
            byte[] array = new byte[4];

            for (int i = 0; i < 4; ++i) array[3 - i] = bytes[index + i];

            return System.BitConverter.ToSingle(array, 0);
        }

        /// <summary>
        /// Validates the block's checksum, sends versions below IgaSwitchVersion to the legacy
        /// decoder and reads version-10 records, appending them to locationStats without clearing
        /// the list first.
        /// </summary>
        private bool DecodeLocationStats(string encoded)
        {
            bool success = true;

            byte[] decoded = System.Convert.FromBase64String(encoded);
            uint r_crc32 = (uint)ReadInt(decoded, decoded.Length - 4);

            Crc32 crc32 = new Crc32();
            uint p_crc32 = crc32.ComputeHash(decoded, decoded.Length - 4);
            if (p_crc32 != r_crc32)
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "DecodeDigaData: crc32 does not match " + r_crc32 + " , " + p_crc32);
                return false;
            }

            int index = 0;


            // The version sits in bytes 0-3 and the element count in bytes 4-7; records start at
            // byte 8.
            int version = ReadInt(decoded, index);
            index += 4;
            // Data from older client differentiate here.
            if (version < IgaSwitchVersion)
            {
                Globals.TraceMessage("found DIGA version " + version + " which precedes IGA switch version " + IgaSwitchVersion);
                // The legacy decoder receives the original Base64 string and decodes it again from
                // the start.
                return DecodeLegacyLocationStats(encoded);
            }

            // Because DigaVersion equals IgaSwitchVersion, this rejects only versions above 10.
            if (version != DigaVersion)
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "DecodeDigaData: version does not match");
                return false;
            }

            int size = ReadInt(decoded, index);
            index += 4;
            Globals.TraceCategoryMessage(LogCat.DIGA, "loading " + size + " elements for profile '" + profileName + "'");

            // Each record is 16 bytes: location id, resource id, view count and click count, in
            // that order, matching EncodeLocationStats.
            for (int i = 0; i < size; ++i)
            {
                LocationStats adr = new LocationStats();

                adr.LocationId = ReadInt(decoded, index);
                index += 4;

                adr.ResourceId = ReadInt(decoded, index);
                index += 4;
                
                adr.ViewCount = ReadInt(decoded, index);
                index += 4;

                adr.ClickCount = ReadInt(decoded, index);
                index += 4;

                Globals.TraceCategoryMessage(LogCat.DIGA, "locationId " + adr.LocationId + " resourceId " + adr.ResourceId +" viewCount " + adr.ViewCount + " clickCount " + adr.ClickCount);
                locationStats.Add(adr);
            }

            return success;
        }

        /// <summary>
        /// Converts a (4 byte wide) array of bytes to an integer value.
        /// </summary>
        private int ReadInt(byte[] bytes, int index)
        {
            // Bytes are reversed before BitConverter reads them, matching IntToBytes, so on a
            // little-endian host the stream is big-endian. For example, bytes 00 00 00 0A read as
            // 10.
            byte[] array = new byte[4];

            for (int i = 0; i < 4; ++i) array[3 - i] = bytes[index + i];

            return System.BitConverter.ToInt32(array, 0);
        }

        private bool DecodePlayerStats(string encoded)
        {
            bool success = true;

            // Unlike location decoding, the player list is replaced rather than appended to.
            playerStats.Clear();

            byte[] bytes = System.Convert.FromBase64String(encoded);
            string str_times = System.Text.Encoding.UTF8.GetString(bytes);

            // Records are comma-separated. An empty block decodes to an empty string, which splits
            // into one empty element that is skipped below.
            string[] array = str_times.Split(new char[] { ',' });
            Globals.TraceCategoryMessage(LogCat.DIGA, "loading " + array.Count() + " player stats");

            foreach (string str in array)
            {
                if (str.Length <= 0)
                {
                    Globals.TraceCategoryMessage(LogCat.DIGA, "player stats string is empty");
                    continue;
                }

                // Unparsable records are dropped with a trace and do not make the method fail, so
                // it returns true unless FromBase64String throws.
                PlayerStats player_stats = PlayerStats.Parse(str);
                if (player_stats != null) playerStats.Add(player_stats);
                else Globals.TraceCategoryMessage(LogCat.DIGA, "could not create player stats object");
            }

            return success;
        }

        /// <summary>
        /// Converts a (4 byte wide) float value to an array of bytes.
        /// </summary>
        private byte[] FloatToBytes(float value)
        {
            // Same byte reversal as IntToBytes, applied to the float's bit pattern.
            var arr = new byte[4];
            var bytes = System.BitConverter.GetBytes(value);
            for (int i = 0; i < 4; ++i) arr[i] = bytes[3 - i];

            return arr;
        }

        /// <summary>
        /// Converts a (4 byte wide) integer value to an array of bytes.
        /// </summary>
        private byte[] IntToBytes(int value)
        {
            // Reverses BitConverter's host-order bytes so ReadInt can read them back. For example,
            // 10 becomes 00 00 00 0A on a little-endian host.
            var arr = new byte[4];
            var bytes = System.BitConverter.GetBytes(value);
            for (int i = 0; i < 4; ++i) arr[i] = bytes[3 - i];

            return arr;
        }

        /// <summary>
        /// Fetches the new data from the advertisement manager and updates the location list.
        /// </summary>
        internal void MergeLocationStats()
        {
            Globals.TraceCategoryMessage(LogCat.DIGA, "fetching data for profile '" + profileName + "'");

            // EnsureRoot supplies the ad manager instance whose fetched counters are folded in
            // below.
            AdManagerIga ad_manager = State.EnsureRoot<AdManagerIga>();
            List<LocationStats> fetched = ad_manager.GetChildrenOfType();

            // Each fetched entry is summed into the stored entry with the same location and
            // resource id, or copied into a new entry when none matches. The fetched objects
            // themselves are never put in the list.
            foreach (var adr in fetched)
            {
                bool found_entry = false;
                foreach (LocationStats adrv in locationStats)
                {
                    if (adr.MatchesKey(adrv))
                    {
                        adrv.MergeFrom(adr);
                        found_entry = true;
                        break;
                    }
                }

                if (!found_entry)
                {
                    locationStats.Add(new LocationStats(adr));
                }
            }

            ad_manager.CreateEditorProxy();
        }

        /// <summary>
        /// Returns an empty stats block followed by its checksum, encoded into a string.
        /// </summary>
        private string EncodeEmptyStats()
        {
            // Pruning runs here even though no location record is written, so zero-count entries
            // leave the list on every ToCommandString call.
            RemoveEmptyLocationStats();

            List<byte> data = new List<byte>();

            Crc32 crc32 = new Crc32();
            // The checksum is taken over an empty array, so the block is exactly four bytes long.
            uint checksum = crc32.ComputeHash(data.ToArray()); 
            data.AddRange(IntToBytes((int)checksum));

            return System.Convert.ToBase64String(data.ToArray());
        }

        /// <summary>
        /// Returns the advertisement track stats encoded into a string.
        /// </summary>
        private string EncodeLocationStats()
        {
            // Entries with zero views and zero clicks are dropped before counting, so size matches
            // the records written.
            RemoveEmptyLocationStats();

            // A capacity of 12 plus 16 per entry covers the 8-byte header, the records and the
            // 4-byte checksum.
            List<byte> data = new List<byte>(12 + locationStats.Count * 16);

            int size = locationStats.Count;
            data.AddRange(IntToBytes(DigaVersion));
            data.AddRange(IntToBytes(size));

            Globals.LogCategoryTrace(LogCat.DIGA, "saving " + size + " elements for profile '" + profileName + "'");

            foreach (LocationStats adr in locationStats)
            {
                data.AddRange(IntToBytes(adr.LocationId));
                data.AddRange(IntToBytes(adr.ResourceId));
                data.AddRange(IntToBytes(adr.ViewCount));
                data.AddRange(IntToBytes(adr.ClickCount));

                Globals.TraceCategoryMessage(LogCat.DIGA, "location " + adr.LocationId + " resource " + adr.ResourceId +" viewcount " + adr.ViewCount + " clickcount " + adr.ClickCount);
            }

            // The checksum covers the header and the records; DecodeLocationStats recomputes it
            // over all but the last four bytes.
            Crc32 crc32 = new Crc32();
            uint checksum = crc32.ComputeHash(data.ToArray());
            data.AddRange(IntToBytes((int)checksum));

            return System.Convert.ToBase64String(data.ToArray());
        }

        /// <summary>
        /// Returns the player stats encoded into a string.
        /// </summary>
        private string EncodePlayerStats()
        {
            // Builds record,record,... with no trailing comma. An empty list gives an empty
            // string, whose Base64 form is also empty.
            string str = string.Empty;

            for (int i = 0; i < playerStats.Count; ++i)
            {
                PlayerStats val = playerStats[i];
                str = str + val.ToCommandString();
                if (i < playerStats.Count - 1) str = str + ",";
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);

            return System.Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Constructs an object of this class from a string read from cache.
        /// </summary>
        private bool InitFromCommandString(string commandString)
        {
            bool success = true;

            string[] array = commandString.Split(new char[] { ',' });
            // Exactly five comma-separated parts are required, so a missing or extra part fails
            // the whole load.
            if (array.Count() != 5)
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "ProfileStats:InitFromCommandString: wrong element count");
                return false;
            }

            Globals.TraceCategoryMessage(LogCat.DIGA, "loading profile stats for profile '" + array[0] + "'");

            int stp_version;
            if (!int.TryParse(array[4], out stp_version))
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "ProfileStats:InitFromCommandString: could not parse player stats version '" + array[4] + "'");
                return false;
            }

            // The version is checked before any field is assigned, so a rejected string leaves the
            // instance untouched.
            if (stp_version != PlayerStatsVersion)
            {
                Globals.ReportErrorCategory(LogCat.DIGA, "ProfileStats:InitFromCommandString: player stats versions do not match");
                return false;
            }

            profileName = array[0];
            // Any value other than "1" means not registered.
            isRegistered = array[1] == "1";
            if (isRegistered) Globals.TraceCategoryMessage(LogCat.DIGA, "player is registered");
            
            // The && chain stops at the first failure, so player stats are not decoded when
            // location decoding fails.
            success = success && DecodeLocationStats(array[2]);
            success = success && DecodePlayerStats(array[3]);

            return success;
        }

        /// <summary>
        /// One aggregated set of race statistics, keyed by track, tournament, weather, mode and
        /// race class and stored as 15 semicolon-separated integers.
        /// </summary>
        public class PlayerStats
        {
            private int crashes; private int finishes; private int raceClass; private int mode; private int laps; private int maxJumpDistance; private int meters; private int starts;
            private int time; private int topSpeed; private int track; private int tournament; private int weather; private int replays; private int playAd; private RaceType raceType;

            /// <summary>
            /// Used only by Parse. Fields that ReadFromString never reaches after an earlier
            /// failure keep these defaults: -1 for tournament and 0 for the rest.
            /// </summary>
            private PlayerStats() { tournament = -1; }

            public PlayerStats(int track, int tournament, int weather, GameMode gameMode, RaceType raceType, int time, int meters, int starts, int finishes, int laps, int topSpeed, int maxJumpDistance, int crashes, int replays, int playAd)
            {
                Race = raceType;
                // The game mode is stored as its integer value in RaceClass, which is part of the
                // merge key.
                RaceClass = (int)gameMode;

                Track = track;
                Tournament = tournament;
                Weather = weather;

                // Every entry built here gets Mode 1; only parsed entries can carry other modes.
                Mode = 1;

                Time = time;
                Meters = meters;
                Starts = starts;
                Finishes = finishes;
                Laps = laps;
                TopSpeed = topSpeed;
                MaxJumpDistance = maxJumpDistance;

                Crashes = crashes;
                Replays = replays;

                PlayAd = playAd;

                Globals.TraceCategoryMessage(LogCat.DIGA, "creating player stats track=" + Track + " tournament=" + Tournament + " weather=" + Weather + " raceClass=" + RaceClass + " mode=" + Mode + " time=" + Time + " meters="
                    + Meters + " starts=" + Starts + " finishes=" + Finishes + " laps=" + Laps + " topspeed=" + TopSpeed + " maxjumpdist="+ MaxJumpDistance + " crashes=" + Crashes +" replays=" + Replays + " playad=" + PlayAd);
            }

            public int Crashes { get { return crashes; } private set { crashes = value; } }

            public int Finishes { get { return finishes; } private set { finishes = value; } }

            public int RaceClass { get { return raceClass; } private set { raceClass = value; } }

            public int Mode { get { return mode; } private set { mode = value; } }

            public int Laps { get { return laps; } private set { laps = value; } }

            public int MaxJumpDistance { get { return maxJumpDistance; } private set { maxJumpDistance = value; } }

            public int Meters { get { return meters; } private set { meters = value; } }

            public int Starts { get { return starts; } private set { starts = value; } }

            public int Time { get { return time; } private set { time = value; } }

            public int TopSpeed { get { return topSpeed; } private set { topSpeed = value; } }

            public int Tournament { get { return tournament; } private set { tournament = value; } }

            public int Track { get { return track; } private set { track = value; } }

            public int Weather { get { return weather; } private set { weather = value; } }

            public int Replays { get { return replays; } private set { replays = value; } }

            public int PlayAd { get { return playAd; } private set { playAd = value; } }

            public RaceType Race { get { return raceType; } private set { raceType = value; } }

            /// <summary>
            /// Adds and overrides statistics of this instance by the same values of the given instance.
            /// </summary>
            public bool MergeFrom(PlayerStats other)
            {
                // An entry with a different key is left unchanged and the method returns false.
                if (!other.IsSameKey(this)) return false;

                // Counters are summed, TopSpeed and MaxJumpDistance keep the larger value, and
                // PlayAd and Race keep this instance's values. For example, times 120 and 90 give
                // 210, and top speeds 80 and 95 give 95.
                Time = Time + other.Time;
                Meters = Meters + other.Meters;
                Starts = Starts + other.Starts;
                Finishes = Finishes + other.Finishes;
                Laps = Laps + other.Laps;
                Crashes = Crashes + other.Crashes;
                Replays = Replays + other.Replays;

                if (other.TopSpeed > TopSpeed) TopSpeed = other.TopSpeed;
                if (other.MaxJumpDistance > MaxJumpDistance) MaxJumpDistance = other.MaxJumpDistance;

                Globals.TraceCategoryMessage(LogCat.DIGA, "adding player stats time=" + Time + " meters=" + Meters + " starts=" + Starts + " finishes="
                    + Finishes + " laps=" + Laps + " crashes=" + Crashes + " topspeed=" + TopSpeed + " maxjumpdist=" + MaxJumpDistance + " replays=" + Replays + " playad=" + PlayAd);

                return true;
            }

            /// <summary>
            /// Create instance of this class from a string.
            /// </summary>
            public static PlayerStats Parse(string commandString)
            {
                // ReadFromString fills the fields directly, and a failure gives null.
                PlayerStats new_instance = new PlayerStats();
                if (new_instance.ReadFromString(commandString)) return new_instance;

                return null;
            }

            /// <summary>
            /// Returns the player stats encoded into a string.
            /// </summary>
            public string ToCommandString()
            {
                // The field order here must match the indices read in ReadFromString. Race is not
                // written, so parsed entries keep the enum's default value.
                string str = string.Empty;
                str = str + Track + ";";
                str = str + Tournament + ";";
                str = str + Weather + ";";
                str = str + RaceClass + ";";
                str = str + Mode + ";";
                str = str + Time + ";";
                str = str + Meters + ";";
                str = str + Starts + ";";
                str = str + Finishes + ";";
                str = str + Laps + ";";
                str = str + TopSpeed + ";";
                str = str + MaxJumpDistance + ";";
                str = str + Crashes + ";";
                str = str + Replays + ";";
                str = str + PlayAd;

                return str;
            }

            /// <summary>
            /// Checks if the given instance has the same track, tournament, weather, mode and race class.
            /// </summary>
            public bool IsSameKey(PlayerStats other)
            {
                // RaceType, the counters and PlayAd are not part of the key.
                return (Track == other.Track && Tournament == other.Tournament && Weather == other.Weather && Mode == other.Mode && RaceClass == other.RaceClass);
            }

            public bool ReadFromString(string commandString)
            {
                // Exactly 15 fields are required, matching ToCommandString.
                string[] array = commandString.Split(new char[] { ';' });
                if (array.Length != 15)
                {
                    Globals.ReportErrorCategory(LogCat.DIGA, "PlayerStats:ReadFromString: could not parse string, wrong element count.");
                    return false;
                }

                bool ret_val = true;

                // The && chain stops at the first unparsable field: that field gets 0 from
                // TryParse, and the fields after it keep their earlier values.
                ret_val = ret_val && int.TryParse(array[0], out track);
                ret_val = ret_val && int.TryParse(array[1], out tournament);
                ret_val = ret_val && int.TryParse(array[2], out weather);
                ret_val = ret_val && int.TryParse(array[3], out raceClass);
                ret_val = ret_val && int.TryParse(array[4], out mode);
                ret_val = ret_val && int.TryParse(array[5], out time);
                ret_val = ret_val && int.TryParse(array[6], out meters);
                ret_val = ret_val && int.TryParse(array[7], out starts);
                ret_val = ret_val && int.TryParse(array[8], out finishes);
                ret_val = ret_val && int.TryParse(array[9], out laps);
                ret_val = ret_val && int.TryParse(array[10], out topSpeed);
                ret_val = ret_val && int.TryParse(array[11], out maxJumpDistance);
                ret_val = ret_val && int.TryParse(array[12], out crashes);
                ret_val = ret_val && int.TryParse(array[13], out replays);
                ret_val = ret_val && int.TryParse(array[14], out playAd);
                if (!ret_val) Globals.ReportErrorCategory(LogCat.DIGA, "7");

                Globals.TraceCategoryMessage(LogCat.DIGA, "creating player stats track=" + Track + " tournament=" + Tournament + " weather=" + Weather + "raceClass=" + RaceClass + " mode=" + Mode + " time=" + Time
                    + " meters=" + Meters + " starts=" + Starts + " finishes=" + Finishes + " laps=" + Laps + " topspeed=" + TopSpeed + " maxjumpdist=" + MaxJumpDistance + " crashes=" + Crashes + " replays=" + Replays + " playad=" + PlayAd);

                return ret_val;
            }
        }

        /// <summary>
        /// Holds an advertisement location and resource id with its number of views and clicks.
        /// </summary>
        public class LocationStats
        {
            public int ClickCount;

            public int LocationId;

            public int ResourceId;

            public int ViewCount;

            public LocationStats() { }

            /// <summary>
            /// Copy constructor used by MergeLocationStats, so stored entries are separate objects
            /// from the fetched ones.
            /// </summary>
            public LocationStats(LocationStats other)
            {
                LocationId = other.LocationId;
                ResourceId = other.ResourceId;
                ViewCount = other.ViewCount;
                ClickCount = other.ClickCount;
            }

            public bool MergeFrom(LocationStats other)
            {
                // Entries are keyed by location and resource id together; on a mismatch, an error
                // is reported and nothing is added.
                if (!MatchesKey(other))
                {
                    Globals.ReportError("trying to add IGA data for a wrong location/resource id");
                    return false;
                }

                // Counts are summed; for example, 3 views plus 2 views give 5.
                ViewCount += other.ViewCount;
                ClickCount += other.ClickCount;

                return true;
            }

            public bool MatchesKey(LocationStats other)
            {
                return LocationId == other.LocationId && ResourceId == other.ResourceId;
            }
        }
    }
}
