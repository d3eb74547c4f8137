/*
 * Immutable pair compared by content; it matches BindingPair except for the labels ToString
 * prints.
 */
using System.Collections.Generic;

namespace Markup {
    internal sealed class ResourcePair<T0, T1> {
        private readonly T0 first;
        private readonly T1 second;

        public T0 First() {
            return first;
        }

        public T1 Second() {
            return second;
        }
        public override bool Equals(object obj) {
            var other = obj as ResourcePair<T0, T1>;
            // A null, another type, or different type arguments compare unequal.
            return other != null && (EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second));
        }
        public override int GetHashCode() {
            // Equal pairs give equal hashes, because both parts go through the same default
            // comparers before the FNV-style combine and shift mixing.
            var hash = (((-2128831035 ^ EqualityComparer<T0>.Default.GetHashCode(first)) * 16777619 ^ EqualityComparer<T1>.Default.GetHashCode(second)) * 16777619);
            hash += hash << 13;
            hash ^= hash >> 7;
            hash += hash << 3;
            hash ^= hash >> 17;
            hash += hash << 5;
            return hash;
        }
        /// <summary>
        /// Null parts print as empty text between the p and ri labels.
        /// </summary>
        public override string ToString() {
            return string.Concat(
                new object[] {
                    "{", " p = ",
                    (first != null) ? first.ToString() : string.Empty,
                    ", ri = ",
                    (second != null) ? second.ToString() : string.Empty, " }"
                });
        }
        public ResourcePair(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }
    }
}
