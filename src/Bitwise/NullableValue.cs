/*
 * Stores an optional struct value as a boxed object, where null means empty, and makes it
 * serializable by both protobuf-net and XmlSerializer. Protobuf goes through the Value property,
 * which wraps a present value in a ValueHolder and returns null when empty so the member is left
 * out. XML goes through ReadXml and WriteXml, which write xsi:nil for an empty value and the
 * value's text otherwise. A default-constructed instance is empty, because boxedValue starts as
 * null.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using ProtoBuf;

using UnityEngine;

namespace Bitwise
{
	[ProtoContract]
    public struct NullableValue<T0> : IXmlSerializable where T0 : struct
	{
        /// <summary>
        /// Null means empty; otherwise it holds a boxed T0, and every accessor casts it straight
        /// back to T0.
        /// </summary>
        private object boxedValue;

        public NullableValue(Nullable<T0> value)
        {
            // Boxing a Nullable<T0> with no value yields null, and boxing one with a value yields
            // the boxed T0, so HasValue matches the argument's HasValue.
            boxedValue = value;
        }

		[ProtoContract]
        public class ValueHolder
        {
			[ProtoMember(1)]
            public T0 storedValue;
        }

		[ProtoMember(1)]
        public NullableValue<T0>.ValueHolder Value
        {
            get
            {
                if (!HasValue()) return null;

                NullableValue<T0>.ValueHolder holder = new NullableValue<T0>.ValueHolder();
                holder.storedValue = GetValue();
                return holder;
            }

            set
            {
                // A null holder from the deserializer leaves the value empty; otherwise the
                // holder's field is boxed.
                if (value == null)
                    boxedValue = null;
                else
                    boxedValue = value.storedValue;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasValue()
        {
            return (this.boxedValue != null);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static NullableValue<T0> Empty()
        {
            NullableValue<T0> empty = new NullableValue<T0>();
            return empty;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Nullable<T0> ToNullable()
        {
            Nullable<T0> nullable = default(Nullable<T0>);
            if (this.boxedValue != null)
            {
                nullable = new Nullable<T0>((T0)this.boxedValue);
            }
            return nullable;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetNullable(Nullable<T0> value)
        {
            this.boxedValue = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public T0 GetValue()
        {
            // On an empty value the unboxing cast of null throws, so check HasValue first or use
            // GetValueOrDefault.
            return (T0)this.boxedValue;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetValue(T0 value)
        {
            this.boxedValue = value;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
			// The attribute is looked up by its qualified name, so it matches only when the
			// document uses the xsi prefix.
			string attribute = reader.GetAttribute("xsi:nil");
			if (!string.IsNullOrEmpty(attribute) && attribute == "true")
			{
				this.boxedValue = null;
			}
			else
			{
				// Only bool and int are parsed. WriteXml emits ToString, so true is written as
				// True, which bool.Parse accepts because it ignores case.
				string value = reader.ReadString();
				if (typeof(T0) == typeof(bool))
				{
					this.boxedValue = bool.Parse(value);
				}
                else if (typeof(T0) == typeof(int))
                {
                    this.boxedValue = int.Parse(value);
                }
                else
				{
                    string message = "MagicNullable<T> cannot handle type T " + typeof(T0);
					throw new NotImplementedException(message);
				}
			}

            // Moves the reader on from the node where the nil check or ReadString left it.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (this.boxedValue == null)
            {
                writer.WriteAttributeString("xsi", "nil", XmlSchema.InstanceNamespace, "true");
            }
			else
			{
				writer.WriteString(this.boxedValue.ToString());
			}
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj)) return false;
            // Only another NullableValue<T0> can be equal; a bare T0 is compared through the ==
            // operator instead.
            if (obj.GetType() != typeof(NullableValue<T0>)) return false;
            return this.IsEqualTo((NullableValue<T0>)obj);
        }

        public override int GetHashCode()
        {
            return (this.boxedValue == null) ? 0 : this.boxedValue.GetHashCode();
        }

        public bool IsEqualTo(NullableValue<T0> other)
        {
            // object.Equals treats two empty values as equal, and an empty value and a set value
            // as unequal.
            return object.Equals(other.boxedValue, this.boxedValue);
        }

        public T0 GetValueOrDefault()
        {
            if (!HasValue()) return default(T0);
            return (T0)this.boxedValue;
        }

        public void Clear()
        {
            this.boxedValue = null;
        }

        /// <summary>
        /// An empty left side never equals any T0, so == gives false and != gives true for it.
        /// There is no == between two NullableValue instances.
        /// </summary>
        public static bool operator ==(NullableValue<T0> left, T0 right)
        {
            if (!left.HasValue()) return false;
            return left.GetValue().Equals(right);
        }

        public static implicit operator NullableValue<T0>(T0 value)
        {
            // Goes through the Nullable constructor, so a conversion from a T0 always gives a set
            // value.
            return new NullableValue<T0>(value);
        }

        public static bool operator !=(NullableValue<T0> left, T0 right)
        {
            if (!left.HasValue()) return true;
            return !(left.GetValue().Equals(right));
        }
    }
}
