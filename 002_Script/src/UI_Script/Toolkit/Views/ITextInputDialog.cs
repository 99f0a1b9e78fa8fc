/*
 * Text input dialog contract. A Zenject factory builds it from InitializationData, and callers
 * await a pair of a flag and the entered string.
 */
using Cysharp.Threading.Tasks;
using Studio.UI;
using Zenject;

namespace UI_Script.Toolkit.Views
{
        public interface ITextInputDialog : IView
        {
                UniTask<(bool, string)> AwaitSubmitAsync();
                
                public class Factory : PlaceholderFactory<InitializationData, ITextInputDialog>
                {
                        
                }
                
                /// <summary>
                /// The factory's single argument: the dialog's title, content, placeholder and
                /// confirm button text.
                /// </summary>
                public struct InitializationData
                {
                        public string Title { get; set; }
                        
                        public string Content { get; set; }
                        
                        public string Placeholder { get; set; }
                        
                        public string ConfirmButtonText { get; set; }
                }
        }
}
