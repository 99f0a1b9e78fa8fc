// Stand-in for UnityEngine.UIElements.StyleEnum<T>: an enum style value or a keyword.
namespace UnityEngine.UIElements
{
    public struct StyleEnum<T> where T : struct, System.IConvertible
    {
        /// <summary>
        /// Setting this leaves keyword unchanged in this stub, unlike Unity, whose setter also sets
        /// keyword to Undefined.
        /// </summary>
        public T value { get; set; }

        public StyleKeyword keyword { get; set; }

        public StyleEnum(T v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleEnum(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);

        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);

        public static bool operator ==(StyleEnum<T> lhs, StyleEnum<T> rhs) =>
            lhs.keyword == rhs.keyword && System.Collections.Generic.EqualityComparer<T>.Default.Equals(lhs.value, rhs.value);

        public static bool operator !=(StyleEnum<T> lhs, StyleEnum<T> rhs) => !(lhs == rhs);

        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;

        public override int GetHashCode() => System.HashCode.Combine(value, keyword);
    }
}
