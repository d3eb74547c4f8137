namespace ProtoBuf.Meta
{
    using System;

    /// <summary>
    /// Represents an inherited type in a type hierarchy.
    /// </summary>
    public sealed class SubType
    {
        private readonly int fieldNumber;
        private readonly MetaType derivedType;
        private ProtoBuf.Serializers.IProtoSerializer serializer;

        /// <summary>
        /// Creates a new SubType instance.
        /// </summary>
        public SubType(int fieldNumber, MetaType derivedType)
        {
            if (derivedType == null) throw new ArgumentNullException("derivedType");
            // Field numbers start at 1, so zero and negative values are rejected.
            if (fieldNumber <= 0) throw new ArgumentOutOfRangeException("fieldNumber");
            this.fieldNumber = fieldNumber;
            this.derivedType = derivedType;
        }
        /// <summary>
        /// Indicates the number of this particular sub-type (used to identify the sub-type implementation when serialized).
        /// </summary>
        public int FieldNumber { get { return fieldNumber; } }
        /// <summary>
        /// The sub-type to be considered.
        /// </summary>
        public MetaType DerivedType { get { return derivedType; } }

        internal ProtoBuf.Serializers.IProtoSerializer Serializer
        {
            get {
                // Built on first use and cached for later calls.
                if(serializer == null) serializer = BuildSerializer();
                    return serializer;
            }
        }

        private ProtoBuf.Serializers.IProtoSerializer BuildSerializer()
        {
            ProtoBuf.Serializers.IProtoSerializer ser = new ProtoBuf.Serializers.SubItemSerializer(
                derivedType.Type, derivedType.GetKey(false, false), derivedType);
            // The derived type is written as a length-delimited field tagged with fieldNumber,
            // which is how a reader tells which sub-type follows.
            return new ProtoBuf.Serializers.TagDecorator(fieldNumber, ProtoBuf.WireType.String, false, ser);
        }
    }
}
