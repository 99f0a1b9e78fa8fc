// Stand-in for UnityEngine.UIElements.StyleBackground: a background style value or a keyword.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Unlike Unity's, this struct defines no == or != operator.
    /// </summary>
    public struct StyleBackground
    {
        public Background value { get; set; }

        public StyleKeyword keyword { get; set; }

        public StyleBackground(Background v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v))
        {
        }

        public StyleBackground(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);

        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);

        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
    }
}
