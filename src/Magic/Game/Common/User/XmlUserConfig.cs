/*
 * Holds per-user settings for XML and protobuf serialization, storing personal-best split times as
 * strings of six comma-joined integers keyed by an id. get_PB and set_PB convert between that
 * string and a six-element int list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User
{
    [XmlType("UserConfig")]
    [ProtoContract]
    public class XmlUserConfig : XmlSection
    {
        [ProtoMember(2), XmlAttribute]
        public GameMode GameMode = GameMode.DEFAULT;

        [ProtoMember(3), XmlAttribute]
        public string Language = null;

        [ProtoMember(4)]
        public List<string> ProfileStats = new List<string>();

        [ProtoMember(5), XmlAttribute]
        public int RaceType = 0;

        /// <summary>
        /// Without a ProtoMember tag, protobuf skips this list; the XML serializer still writes it
        /// as a public field.
        /// </summary>
        public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

        [ProtoMember(11), XmlAttribute]
        public string TrackName = null;

        [ProtoMember(12)]
        public List<UiHintPair> UiHints = new List<UiHintPair>();

        [ProtoMember(13), XmlAttribute]
        public int Weather = 0;

        [ProtoMember(18)]
        public List<PBEntry> PersonalBest = new List<PBEntry>();

        public List<int> get_PB(string PBKey)
        {
            var bpe = PersonalBest.Find(p => p.Id.Equals(PBKey));

            if(bpe != null)
            {
                var checkpoints = bpe.Checkpoints.Split(',');
                // Any stored string that does not split into exactly six parts yields the all-zero
                // list; Convert.ToInt32 throws on a non-numeric part.
                if (checkpoints.Length == 6)
                    return new List<int> { Convert.ToInt32(checkpoints[0]), Convert.ToInt32(checkpoints[1]), Convert.ToInt32(checkpoints[2]), Convert.ToInt32(checkpoints[3]), Convert.ToInt32(checkpoints[4]), Convert.ToInt32(checkpoints[5]) };
            }

            return new List<int> { 0, 0, 0, 0, 0, 0 };
        }

        public void set_PB(string PBKey, List<int> Checkpoints)
        {
            var bpe = PersonalBest.Find(p => p.Id.Equals(PBKey));

            // A list of any length but six is stored as six zeros; [1,2,3,4,5,6] becomes
            // "1,2,3,4,5,6".
            string PB = (Checkpoints.Count != 6) ? "0,0,0,0,0,0" : Checkpoints[0]+","+Checkpoints[1]+","+Checkpoints[2]+","+Checkpoints[3]+","+Checkpoints[4]+","+Checkpoints[5];

            // Updating in place keeps this method from adding a second entry for a key it already
            // stored.
            if (bpe != null)
            {
                bpe.Checkpoints = PB;
            }
            else
            {
                bpe = new PBEntry();
                bpe.Id = PBKey;
                bpe.Checkpoints = PB;

                PersonalBest.Add(bpe);
            }
        }
    }
}
