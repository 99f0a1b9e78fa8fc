// Stand-in for UnityEngine.UIElements.StyleColor: a colour style value or a keyword.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unlike Unity's, this struct defines no == or != operator.
    /// </summary>
    public struct StyleColor
    {
        public Color value { get; set; }

        public StyleKeyword keyword { get; set; }

        public StyleColor(Color v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleColor(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);

        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
    }
}
