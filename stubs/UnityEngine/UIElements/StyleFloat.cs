// Stand-in for UnityEngine.UIElements.StyleFloat: a number style value or a keyword.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unlike Unity's, this struct defines no == or != operator.
    /// </summary>
    public struct StyleFloat
    {
        public float value { get; set; }

        public StyleKeyword keyword { get; set; }

        public StyleFloat(float v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleFloat(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);

        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
    }
}
