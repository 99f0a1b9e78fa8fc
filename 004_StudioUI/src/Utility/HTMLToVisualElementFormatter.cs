/*
 * Turns an HTML string into a flat list of UI Toolkit elements with the HtmlAgilityPack parser.
 * AddNodes walks the tree depth-first and appends text and rich-text tags to one shared
 * StringBuilder. At each block element or image, FlushText turns the text so far into one
 * rich-text label. A shared hasLink flag records whether the pending text contains a link, so only
 * labels with links get the click manipulator and the optional cursor manipulator. Format runs one
 * last flush so trailing text is not lost.
 */
using System.Collections.Generic;
using System.Text;
using HtmlAgilityPack;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    /// <summary>
    /// Makes one rich-text label per block of the HTML (paragraph, heading, list item, ...) and one element per
    /// image; bold, italic and underline become rich-text tags and links become link tags that open through the
    /// link handler.
    /// </summary>
    public class HTMLToVisualElementFormatter<TCursor> : IHTMLToVisualElementFormatter
    {
        public const string TextClass = "html-text";
        public const string ImageClass = "html-image";

        /// <summary>
        /// Tags whose content becomes a separate label; nested blocks each flush before and after,
        /// so no label spans two blocks.
        /// </summary>
        private static readonly HashSet<string> s_BlockTags = new HashSet<string>
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "blockquote", "pre", "table", "tr", "section"
        };

        private readonly ILinkHandler _linkHandler;
        private readonly string _linkColor;
        private readonly TCursor _linkCursor;

        /// <param name="linkColor">The colour of link text (null: the default link colour)</param>
        public HTMLToVisualElementFormatter(ILinkHandler linkHandler, string linkColor, TCursor linkCursor)
        {
            _linkHandler = linkHandler;
            _linkColor = linkColor;
            _linkCursor = linkCursor;
        }

        /// <summary>
        /// The manipulator that shows the link cursor over links; none by default.
        /// </summary>
        protected virtual CursorManipulator<TCursor> CreateCursorManipulator(TCursor cursor, bool onlyOnTextLink) => null;

        public List<VisualElement> Format(string html)
        {
            var document = new HtmlDocument();
            // Null input is parsed as an empty string, which gives an empty list.
            document.LoadHtml(html ?? string.Empty);

            var elements = new List<VisualElement>();
            var text = new StringBuilder();
            // Passed by reference through the whole walk and reset by every flush, so it describes
            // only the text currently being built.
            bool hasLink = false;
            AddNodes(document.DocumentNode, elements, text, ref hasLink);
            FlushText(elements, text, ref hasLink);
            return elements;
        }

        private void AddNodes(HtmlNode parent, List<VisualElement> elements, StringBuilder text, ref bool hasLink)
        {
            foreach (var node in parent.ChildNodes)
            {
                if (node.NodeType == HtmlNodeType.Text)
                {
                    // Text is decoded from entities and kept with its inner whitespace; FlushText
                    // trims only the ends.
                    text.Append(HtmlEntity.DeEntitize(node.InnerText));
                    continue;
                }
                // Comments and other non-element nodes are skipped along with anything they hold.
                if (node.NodeType != HtmlNodeType.Element)
                {
                    continue;
                }

                string tag = node.Name.ToLowerInvariant();
                // For example, "<p>Hi <b>there</b></p><p>x</p>" yields two labels, "Hi
                // <b>there</b>" and "x", because each p flushes on entry and exit.
                if (s_BlockTags.Contains(tag))
                {
                    FlushText(elements, text, ref hasLink);
                    AddNodes(node, elements, text, ref hasLink);
                    FlushText(elements, text, ref hasLink);
                    continue;
                }

                switch (tag)
                {
                    case "br":
                        text.Append('\n');
                        break;
                    case "img":
                        FlushText(elements, text, ref hasLink);
                        // Flushing first keeps the text order around the image; the src goes into
                        // userData and the alt text into tooltip, and either is null when the
                        // attribute is missing.
                        var image = new VisualElement { userData = node.GetAttributeValue("src", null), tooltip = node.GetAttributeValue("alt", null) };
                        image.AddToClassList(ImageClass);
                        elements.Add(image);
                        break;
                    case "a":
                        // The fixed closing string below closes link, color and u in that nesting,
                        // so the opening tag built here must open them in matching order.
                        var href = HtmlEntity.DeEntitize(node.GetAttributeValue("href", string.Empty));
                        text.Append(VisualElementUtility.FormatLabelLinkOpeningTag(href, _linkColor));
                        AddNodes(node, elements, text, ref hasLink);
                        text.Append("</u></color></link>");
                        // Set after the children are added, so the label that finally holds this
                        // text gets the link manipulators.
                        hasLink = true;
                        break;
                    case "b":
                    case "strong":
                        AddStyled(node, "b", elements, text, ref hasLink);
                        break;
                    case "i":
                    case "em":
                        AddStyled(node, "i", elements, text, ref hasLink);
                        break;
                    case "u":
                        AddStyled(node, "u", elements, text, ref hasLink);
                        break;
                    case "script":
                    case "style":
                        // Script and style elements are dropped together with their contents.
                        break;
                    default:
                        // Unknown inline tags such as span add their children's text with no
                        // styling.
                        AddNodes(node, elements, text, ref hasLink);
                        break;
                }
            }
        }

        private void AddStyled(HtmlNode node, string richTag, List<VisualElement> elements, StringBuilder text, ref bool hasLink)
        {
            // Wraps the children's output in the matching rich-text tag; for example,
            // <strong>a</strong> becomes <b>a</b>.
            text.Append('<').Append(richTag).Append('>');
            AddNodes(node, elements, text, ref hasLink);
            text.Append("</").Append(richTag).Append('>');
        }

        private void FlushText(List<VisualElement> elements, StringBuilder text, ref bool hasLink)
        {
            var content = text.ToString().Trim();
            text.Clear();
            // Whitespace-only text makes no label, but it still clears hasLink so the flag cannot
            // carry over to the next block.
            if (content.Length == 0)
            {
                hasLink = false;
                return;
            }

            var label = new Label(content) { enableRichText = true };
            label.AddToClassList(TextClass);
            if (hasLink)
            {
                label.AddManipulator(new LinkClickManipulator(_linkHandler));
                var cursorManipulator = CreateCursorManipulator(_linkCursor, true);
                if (cursorManipulator != null)
                {
                    label.AddManipulator(cursorManipulator);
                }
            }

            hasLink = false;
            elements.Add(label);
        }
    }
}
