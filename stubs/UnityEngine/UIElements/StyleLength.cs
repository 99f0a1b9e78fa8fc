// Stand-in for UnityEngine.UIElements.StyleLength: a length style value or a keyword.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unlike Unity's, this struct defines no == or != operator.
    /// </summary>
    public struct StyleLength
    {
        public Length value { get; set; }

        public StyleKeyword keyword { get; set; }

        public StyleLength(float v) : this(new Length(v))
        {
        }

        public StyleLength(Length v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleLength(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleLength(float v) => new StyleLength(v);

        public static implicit operator StyleLength(Length v) => new StyleLength(v);

        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
    }
}
