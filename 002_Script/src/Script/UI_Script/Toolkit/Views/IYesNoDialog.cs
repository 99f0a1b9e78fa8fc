/*
 * Declares a yes/no dialog view. It reports the user's choice through Submitted, takes four
 * display strings in InitializationData, and is created through a Zenject placeholder factory that
 * takes that data.
 */
using System;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IYesNoDialog : IView
    {
        event Action<bool> Submitted;

        public struct InitializationData
        {
            public string Title { get; set; }
            
            public string Content { get; set; }
            
            public string YesButtonText { get; set; }
            
            public string NoButtonText { get; set; }

            /// <summary>
            /// Two values are equal when all four strings match by string ==, so two nulls count as
            /// equal; GetHashCode combines the same four strings.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Title == other.Title && Content == other.Content && YesButtonText == other.YesButtonText && NoButtonText == other.NoButtonText;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Title, Content, YesButtonText, NoButtonText);
            }
        }

        public class Factory : Zenject.PlaceholderFactory<InitializationData, IYesNoDialog>
        {
        }
    }
}
