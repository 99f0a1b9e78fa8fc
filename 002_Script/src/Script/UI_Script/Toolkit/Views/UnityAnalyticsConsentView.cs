/*
 * Presents the analytics consent popup in two modes, chosen by whether the user has already
 * confirmed once. A first launch shows Accept and Decline. A revisit shows a tracking toggle, an
 * optional delete-previous-data toggle and a Confirm button. All displayed state is derived from
 * the stored data by UpdateUI, which runs after construction, after a reload, after Data is set
 * and after the tracking toggle changes. Every button reports a Result through Submitted and then
 * closes the popup.
 */
using Script.Services;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
	public class UnityAnalyticsConsentView : PopupView, IUnityAnalyticsConsentView
	{
		public Toggle EnableTrackingToggle { get; private set; }
		public Toggle DeletePreviousDataToggle { get; private set; }
		public VisualElement DeletePreviousDataElement { get; private set; }
		public Button ConfirmButton { get; private set; }
		public Button AcceptButton { get; private set; }
		public Button DeclineButton { get; private set; }
		public VisualElement FirstLaunchContent { get; private set; }
		public VisualElement RevisitContent { get; private set; }
		public Label MainLabel { get; private set; }
		public Label InstructionLabel { get; private set; }

		private IUnityAnalyticsConsentView.InitializationData _data;

		/// <summary>
		/// Setting Data immediately redraws the popup from the new values.
		/// </summary>
		public IUnityAnalyticsConsentView.InitializationData Data
		{
			get => _data;
			set
			{
				_data = value;
				UpdateUI();
			}
		}

		public event System.Action<IUnityAnalyticsConsentView.Result> Submitted;

		private readonly IURLOpener _urlOpener;

		private const string k_EnableTrackingToggleName = "EnableTrackingToggle";
		private const string k_DeletePreviousDataToggleName = "DeletePreviousDataToggle";
		private const string k_DeletePreviousDataElementName = "DeletePreviousDataElement";
		private const string k_ConfirmButtonName = "ConfirmButton";
		private const string k_AcceptButtonName = "AcceptButton";
		private const string k_DeclineButtonName = "DeclineButton";
		private const string k_FirstLaunchContentName = "FirstLaunchContent";
		private const string k_RevisitContentName = "RevisitContent";
		private const string k_MainLabelName = "MainLabel";
		private const string k_InstructionLabelName = "InstructionLabel";

		public const string CopyTextInstructionFirstLaunch =
			"Please accept or decline the collection of this data across the Studio app.";

		public const string CopyTextInstructionNotFirstLaunch =
			"Please enable or disable the data collection toggle below and click the “Confirm my choice” button to consent or opt-out of the collection of this data across the Studio app.";

		public UnityAnalyticsConsentView(IViewRoot viewRoot, IShadowRoot shadowRoot, IURLOpener urlOpener) : base(viewRoot, shadowRoot)
		{
			_urlOpener = urlOpener;
			SetupUI();
		}

		/// <summary>
		/// Re-queries all elements and re-subscribes their handlers after the view reloads.
		/// </summary>
		protected override void HandleViewReloaded()
		{
			base.HandleViewReloaded();
			SetupUI();
		}

		private void SetupUI()
		{
			EnableTrackingToggle = VisualElement.Q<Toggle>(k_EnableTrackingToggleName);
			DeletePreviousDataToggle = VisualElement.Q<Toggle>(k_DeletePreviousDataToggleName);
			DeletePreviousDataElement = VisualElement.Q<VisualElement>(k_DeletePreviousDataElementName);
			
			ConfirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);
			AcceptButton = VisualElement.Q<Button>(k_AcceptButtonName);
			DeclineButton = VisualElement.Q<Button>(k_DeclineButtonName);

			FirstLaunchContent = VisualElement.Q<VisualElement>(k_FirstLaunchContentName);
			RevisitContent = VisualElement.Q<VisualElement>(k_RevisitContentName);

			MainLabel = VisualElement.Q<Label>(k_MainLabelName);
			InstructionLabel = VisualElement.Q<Label>(k_InstructionLabelName);
			
			ConfirmButton.clicked += HandleConfirmButtonClicked;
			AcceptButton.clicked += HandleAcceptButtonClicked;
			DeclineButton.clicked += HandleDeclineButtonClicked;
			EnableTrackingToggle.RegisterCallback<ChangeEvent<bool>>(HandleEnableTrackingToggleValueChanged);
			
			MainLabel.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link, true));
			MainLabel.AddManipulator(new LinkClickManipulator(_urlOpener));

			UpdateUI();
		}
		
		/// <summary>
		/// Derives the visible state from _data alone. HasPreviouslyConfirmed selects which content
		/// block and which instruction text are shown.
		/// </summary>
		private void UpdateUI()
		{
			EnableTrackingToggle.value = _data.IsOptedIn;
			// The delete choice is reset on every redraw. Flipping the tracking toggle therefore
			// also unticks delete-previous-data.
			DeletePreviousDataToggle.value = false;
			
			FirstLaunchContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.None : DisplayStyle.Flex;
			RevisitContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.Flex : DisplayStyle.None;

			InstructionLabel.text = _data.HasPreviouslyConfirmed ? CopyTextInstructionNotFirstLaunch : CopyTextInstructionFirstLaunch;

			// The delete option appears only on a revisit, when data was tracked and the user is
			// currently opted out. On a first launch its display is left as it was.
			if(_data.HasPreviouslyConfirmed)
			{
				DeletePreviousDataElement.style.display =
					_data.HasPreviouslyTrackedData && !_data.IsOptedIn ? DisplayStyle.Flex : DisplayStyle.None;
			}
		}

		private void HandleConfirmButtonClicked()
		{
			// Deletion is requested only when the user is opted out and the delete toggle is on.
			// For example, opted in with the toggle ticked still gives DeleteData false.
			Submit(_data.IsOptedIn, !_data.IsOptedIn && DeletePreviousDataToggle.value);
		}

		private void HandleAcceptButtonClicked()
		{
			Submit(true, false);
		}

		private void HandleDeclineButtonClicked()
		{
			Submit(false, false);
		}

		/// <summary>
		/// The result is raised before Close, so subscribers see it while the popup is still open.
		/// </summary>
		private void Submit(bool isOptedIn, bool deleteData)
		{
			Submitted?.Invoke(new IUnityAnalyticsConsentView.Result()
			{
				IsOptedIn = isOptedIn,
				DeleteData = deleteData,
			});
			
			Close();
		}

		private void HandleEnableTrackingToggleValueChanged(ChangeEvent<bool> evt)
		{
			// Writes the toggle into the stored data so that Confirm submits it and the delete
			// option's visibility follows it.
			_data.IsOptedIn = evt.newValue;
			UpdateUI();
		}
	}
}
