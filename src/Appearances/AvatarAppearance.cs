/*
 * Holds one avatar's look as integer variation indices plus two dress colors. Each value can be
 * reached by its field or through a FeatureId indexer that boxes and type-checks it. The indexer
 * is the one path used by the XML constructor, CopyFrom and ToString. Each of these loops over
 * every FeatureId from Dress up to underlying value 15. Protobuf writes the integer fields
 * directly. The colors travel through two float arrays that the serialization callbacks fill
 * before writing, clear after writing, and turn back into colors after reading.
 */
using System;
using System.Linq;
using CustomAvatar;
using ProtoBuf;
using Records;
using UnityEngine;
using Magic.Game.Common.Profile;

namespace Appearances
{
    /// <summary>
    /// Tag numbers, not field order, identify each member on the wire, so a tag must keep its
    /// number once data exists. No member here uses tag 1.
    /// </summary>
    [ProtoContract]
    public class AvatarAppearance : IAppearanceData
    {
        public enum ToggleMode
        {
            Off,
            On
        }

        public enum Alignment
        {
            Left,
            Center,
            Right
        }

        [ProtoMember(4, IsRequired = false)]
        public int Dress;

        /// <summary>
        /// DressColor1 and DressColor2 have no proto tag. They are serialized only through the
        /// float arrays below, which keep red, green and blue, so alpha comes back as 1 after a
        /// round trip.
        /// </summary>
        public Color DressColor1;

        public Color DressColor2;

        [ProtoMember(6, IsRequired = false)]
        public int PlayerModel;

        /// <summary>
        /// Each array holds [r, g, b]. It is non-null only between OnSerializing and OnSerialized
        /// when writing, and between reading and OnDeserialized, which nulls it again.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        private float[] _dressColor1Serializable;

        [ProtoMember(3, IsRequired = false)]
        private float[] _dressColor2Serializable;

        [ProtoMember(7, IsRequired = false)]
        public int Helmet;

        [ProtoMember(8, IsRequired = false)]
        public int Gloves;

        [ProtoMember(9, IsRequired = false)]
        public int StartingNumber;

        [ProtoMember(10, IsRequired = false)]
        public int Boots;

        [ProtoMember(11, IsRequired = false)]
        public int Bindings;

        [ProtoMember(12, IsRequired = false)]
        public int SkinTone;

        [ProtoMember(13, IsRequired = false)]
        public int Jersey;

        /// <summary>
        /// Flag has no ProtoMember. It takes part in CopyFrom, ToString and XML loading, but
        /// protobuf deserialization leaves it at its default.
        /// </summary>
        public int Flag;

        [ProtoMember(5, IsRequired = false)]
        public int Ski;

        [ProtoMember(14, IsRequired = false)]
        public int SkiDesign;

        [ProtoMember(16, IsRequired = false)]
        public int Goggles;

        [ProtoMember(15, IsRequired = false)]
        public int SkiSticksBindings;

        public AvatarAppearance()
        {
        }

        /// <summary>
        /// Reads each feature using its FeatureId name as the key, and a missing key leaves the
        /// field at its default. The result of TryParse is ignored, so text that fails to parse is
        /// still stored as 0: "abc" for Helmet sets Helmet to 0.
        /// </summary>
        public AvatarAppearance(XmlDictionary<string> xml)
        {
            for (FeatureId featureId = FeatureId.Dress; (int)featureId < 16; featureId++)
            {
                string s;
                switch (featureId)
                {
                    // Colors are parsed separately. A malformed or overflowing value is swallowed
                    // and the color stays at its default (all channels zero), so one bad color
                    // does not stop the other features from loading.
                    case FeatureId.DressColor1:
                    case FeatureId.DressColor2:
                        {
                            if (xml.TryGetValue(featureId.ToString(), out s))
                            {
                                try
                                {
                                    this[featureId] = XmlProfile.ColorFromString(s);
                                }
                                catch (FormatException)
                                {
                                }
                                catch (OverflowException)
                                {
                                }
                            }
                            // continue skips the integer parsing below. That parsing would
                            // otherwise pass a boxed int for a color id, and the setter would
                            // throw FormatException.
                            continue;
                        }
                }

                if (xml.TryGetValue(featureId.ToString(), out s))
                {
                    int.TryParse(s, out int value);
                    this[featureId] = value;
                }
            }
        }

        public AvatarAppearance(AvatarAppearance other)
        {
            // Because the copy goes through the indexer, both colors and Flag are included. A null
            // other throws at the first get.
            this.CopyFrom(other);
        }

        public void CopyFrom(AvatarAppearance other)
        {
            // Color is a struct and every other feature is an int, so the copy shares no state
            // with other.
            for (FeatureId featureid = FeatureId.Dress; (int)featureid < 16; featureid++)
            {
                this[featureid] = other[featureid];
            }
        }

        /// <summary>
        /// Rebuilds the two colors from the [r, g, b] arrays read off the wire, then drops the
        /// arrays so they do not linger until the next write.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.DressColor1 = new Color(this._dressColor1Serializable[0], this._dressColor1Serializable[1], this._dressColor1Serializable[2]);
            this.DressColor2 = new Color(this._dressColor2Serializable[0], this._dressColor2Serializable[1], this._dressColor2Serializable[2]);
            this._dressColor2Serializable = null;
            this._dressColor1Serializable = null;
        }

        /// <summary>
        /// Clears the arrays once writing has finished, so only the Color fields hold the colors
        /// between serializations.
        /// </summary>
        [System.Runtime.Serialization.OnSerialized]
        private void OnSerialized(System.Runtime.Serialization.StreamingContext context)
        {
            this._dressColor1Serializable = null;
            this._dressColor2Serializable = null;
        }

        /// <summary>
        /// Runs before writing and snapshots the current colors into fresh three-element arrays.
        /// For example, DressColor1 (0.2, 0.4, 0.6, 1) is written as [0.2, 0.4, 0.6].
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            this._dressColor1Serializable = new float[3];
            this._dressColor2Serializable = new float[3];
            this._dressColor1Serializable[0] = this.DressColor1.r;
            this._dressColor1Serializable[1] = this.DressColor1.g;
            this._dressColor1Serializable[2] = this.DressColor1.b;
            this._dressColor2Serializable[0] = this.DressColor2.r;
            this._dressColor2Serializable[1] = this.DressColor2.g;
            this._dressColor2Serializable[2] = this.DressColor2.b;
        }

        /// <summary>
        /// Maps each FeatureId to its field as a boxed object: Color for the two dress colors, int
        /// for all others. The getter throws NotImplementedException for an id with no case. The
        /// setter throws NotImplementedException for an unknown id and FormatException when the
        /// boxed type is wrong.
        /// </summary>
        public object this[FeatureId featureId]
        {
            get
            {
                switch (featureId)
                {
                    case FeatureId.Dress:
                        return this.Dress;
                    case FeatureId.DressColor1:
                        return this.DressColor1;
                    case FeatureId.DressColor2:
                        return this.DressColor2;
                    case FeatureId.PlayerModel:
                        return this.PlayerModel;
                    case FeatureId.Helmet:
                        return this.Helmet;
                    case FeatureId.Gloves:
                        return this.Gloves;
                    case FeatureId.StartingNumber:
                        return this.StartingNumber;
                    case FeatureId.Boots:
                        return this.Boots;
                    case FeatureId.Bindings:
                        return this.Bindings;
                    case FeatureId.SkinTone:
                        return this.SkinTone;
                    case FeatureId.Jersey:
                        return this.Jersey;
                    case FeatureId.Flag:
                        return this.Flag;
                    case FeatureId.Ski:
                        return this.Ski;
                    case FeatureId.SkiDesign:
                        return this.SkiDesign;
                    case FeatureId.SkiSticksBindings:
                        return this.SkiSticksBindings;
                    case FeatureId.Goggles:
                        return this.Goggles;
                }

                throw new NotImplementedException("get " + featureId.ToString() + " is not handled");
            }
            set
            {
                switch (featureId)
                {
                    case FeatureId.Dress:
                        // The is-check requires an exact boxed int. A boxed long or the string "3"
                        // falls through to the FormatException at the end of the setter.
                        if (value is int)
                        {
                            this.Dress = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.DressColor1:
                        if (value is Color)
                        {
                            this.DressColor1 = (Color)value;
                            return;
                        }
                        break;
                    case FeatureId.DressColor2:
                        if (value is Color)
                        {
                            this.DressColor2 = (Color)value;
                            return;
                        }
                        break;
                    case FeatureId.PlayerModel:
                        if (value is int)
                        {
                            this.PlayerModel = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Helmet:
                        if (value is int)
                        {
                            this.Helmet = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Gloves:
                        if (value is int)
                        {
                            this.Gloves = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.StartingNumber:
                        if (value is int)
                        {
                            this.StartingNumber = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Boots:
                        if (value is int)
                        {
                            this.Boots = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Bindings:
                        if (value is int)
                        {
                            this.Bindings = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.SkinTone:
                        if (value is int)
                        {
                            this.SkinTone = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Jersey:
                        if (value is int)
                        {
                            this.Jersey = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Flag:
                        if (value is int)
                        {
                            this.Flag = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Ski:
                        if (value is int)
                        {
                            this.Ski = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.SkiDesign:
                        if (value is int)
                        {
                            this.SkiDesign = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.SkiSticksBindings:
                        if (value is int)
                        {
                            this.SkiSticksBindings = (int)value;
                            return;
                        }
                        break;
                    case FeatureId.Goggles:
                        if (value is int)
                        {
                            this.Goggles = (int)value;
                            return;
                        }
                        break;
                    default:
                        throw new NotImplementedException("set " + featureId.ToString() + " is not handled");
                }

                // Reached only when a case matched but the value had the wrong type. A null value
                // makes value.GetType() throw NullReferenceException here instead.
                throw new FormatException(featureId.ToString() + " does not handle " + value.GetType());
            }
        }

        /// <summary>
        /// Appends one "Name=value|" segment per feature in enum order, for example "Helmet=4|";
        /// colors use Color's own text form. AvatarCustomizer builds its texture cache keys from
        /// this text, so changing the format or order changes those keys.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;
            for (FeatureId featureid = FeatureId.Dress; (int)featureid < 16; featureid++)
            {
                text = string.Concat(new object[]
                {
                    text,
                    featureid.ToString(),
                    "=",
                    this[featureid],
                    "|"
                });
            }
            return text;
        }
    }
}
