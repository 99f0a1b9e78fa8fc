/*
 * Base for popups with a message and an okay button. The constructor stores the data and looks up
 * element references, then Zenject calls SetupUI to fill the title, content and button text.
 * Pressing okay raises Submitted with GetSubmitData(true) and closes; the close button raises it
 * with GetSubmitData(false) before the base close.
 */
using System;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
     public abstract class OkayDialogBase<TData, TSubmit> : PopupView, IOkayDialog<TSubmit> where TData : struct, IOkayDialogInitializationData
     {
         public event Action<TSubmit> Submitted;
         
         [VisualElementReference]
         public Label ContentLabel { get; private set; }

         [VisualElementReference]
         public Button OkayButton { get; private set; }

         protected TData Data { get; }
        
         public OkayDialogBase(IViewRoot viewRoot, IShadowRoot shadowRoot, TData data) : base(viewRoot, shadowRoot)
         {
             Data = data;
             
             VisualElementUtility.GetVisualElementReferences(this, VisualElement);
         }

         [Zenject.Inject]
         protected virtual void SetupUI()
         {
             TitleLabel.text = Data.Title;
             ContentLabel.text = Data.Content;
             // An empty or null OkayButtonText keeps the button's own text.
             if (!string.IsNullOrEmpty(Data.OkayButtonText))
             {
                 OkayButton.text = Data.OkayButtonText;
             }

             OkayButton.clicked += OnClickOkay;
         }
         
         protected abstract TSubmit GetSubmitData(bool isOkay);

         protected override void HandleViewReloaded()
         {
             base.HandleViewReloaded();
             
             // After a reload the elements are new, so references, text and click handlers are set again.
             VisualElementUtility.GetVisualElementReferences(this, VisualElement);
             SetupUI();
         }

         private void OnClickOkay()
         {
             // Submitted is raised before Close, so handlers run while the popup and its controls
             // are still open.
             Submitted?.Invoke(GetSubmitData(true));

             Close();
         }
         
         protected override void OnClickClose()
         {
             Submitted?.Invoke(GetSubmitData(false));
             base.OnClickClose();
         }
     }    
}
