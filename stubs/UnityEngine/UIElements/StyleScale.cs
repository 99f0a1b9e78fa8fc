// Stand-in for UnityEngine.UIElements.StyleScale: a scale style value or a keyword.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unlike Unity's, this struct defines no == or != operator.
    /// </summary>
    public struct StyleScale
    {
        public Scale value { get; set; }

        public StyleKeyword keyword { get; set; }

        public StyleScale(Scale v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleScale(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleScale(Scale v) => new StyleScale(v);

        public static implicit operator StyleScale(StyleKeyword keyword) => new StyleScale(keyword);
    }
}
