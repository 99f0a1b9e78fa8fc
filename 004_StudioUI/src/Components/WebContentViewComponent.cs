/*
 * Builds a column of content entries inside a root element. HTML is turned into elements by the
 * formatter, and images become entries with the texture as their background. Links are written as
 * encoded anchor HTML and formatted like any other HTML. Entries are tracked in order, so Clear
 * can detach them and UpdateImage can reach an image entry by its position.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    public class WebContentViewComponent : IWebContentViewComponent, IToolkitViewComponent
    {
        public const string EntryClass = "web-content__entry";
        public const string ImageClass = "web-content__image";

        private readonly IHTMLToVisualElementFormatter _formatter;
        /// <summary>
        /// Holds only entries added here, in order, so an index counts HTML, link and image entries
        /// alike. Other children of the root are left alone.
        /// </summary>
        private readonly List<VisualElement> _entries = new List<VisualElement>();

        public WebContentViewComponent(VisualElement rootElement, IHTMLToVisualElementFormatter formatter)
        {
            RootElement = rootElement;
            _formatter = formatter;
        }

        public VisualElement RootElement { get; }

        public void Clear()
        {
            foreach (var entry in _entries)
            {
                entry.RemoveFromHierarchy();
            }

            // After clearing, entry indexes start again from 0.
            _entries.Clear();
        }

        public void AddHTML(string html)
        {
            // The entry is appended before formatting, so HTML that yields no elements still takes
            // an index as an empty entry.
            var entry = AddEntry();
            foreach (var element in _formatter.Format(html))
            {
                entry.Add(element);
            }
        }

        public void AddImage(Texture2D texture)
        {
            var entry = AddEntry();
            entry.AddToClassList(ImageClass);
            SetImage(entry, texture);
        }

        public void AddLink(string url, string text)
        {
            // URL and text are both HTML-encoded, so quotes and angle brackets reach the formatter
            // as text. A null text shows the URL instead.
            AddHTML($"<a href=\"{WebUtility.HtmlEncode(url)}\">{WebUtility.HtmlEncode(text ?? url)}</a>");
        }

        public void UpdateImage(int index, Texture2D texture)
        {
            // Only entries made by AddImage carry the image class, so an HTML entry at a valid
            // index is rejected too.
            if (index < 0 || index >= _entries.Count || !_entries[index].ClassListContains(ImageClass))
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "No image entry at this index.");
            }

            SetImage(_entries[index], texture);
        }

        private VisualElement AddEntry()
        {
            var entry = new VisualElement();
            entry.AddToClassList(EntryClass);
            _entries.Add(entry);
            RootElement.Add(entry);
            return entry;
        }

        private static void SetImage(VisualElement entry, Texture2D texture)
        {
            // A null texture clears the background and hides the entry, so an image can be added
            // before it loads and shown later through UpdateImage.
            entry.style.backgroundImage = texture == null ? new StyleBackground(StyleKeyword.Null) : new StyleBackground(texture);
            entry.style.display = texture == null ? DisplayStyle.None : DisplayStyle.Flex;
        }
    }
}
