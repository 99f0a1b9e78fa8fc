/*
 * Fills a model-details tab from one InitializationData record. The constructor binds the elements
 * marked VisualElementReference, builds the slide show, thumbnail list, scroll buttons and
 * description sub-components, and routes the like and import button clicks to this class's events.
 * Assigning Data rewrites every label, the like state, the publish line and the gallery link
 * through UpdateView. Setting IsMyCreation only re-evaluates whether import is allowed. Both paths
 * end in UpdateDownloadButtonEnabled, which reads the shared _data and _isMyCreation together, so
 * the import button always reflects the latest value of each.
 */
using System;
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
	public class HomeScreenModelDetailsTabViewComponent : IHomeScreenModelDetailsTabViewComponent
	{
		/// <summary>
		/// Zenject factory: Create takes the root VisualElement, and the container supplies the
		/// remaining constructor arguments.
		/// </summary>
		public class Factory : PlaceholderFactory<VisualElement, HomeScreenModelDetailsTabViewComponent>
		{
		}
		
		public const string TextTemplatePublishedDatePublished =
			"Published {0}"; // {0} Should be filled with published date

		public const string TextTemplatePublishedDateNotPublished =
			"Uploaded {0}";

		/// <summary>
		/// N0 adds group separators and no decimals, so a lot count of 1234 reads "1,234 lots"
		/// under an English culture; string.Format uses the current culture to choose the
		/// separator.
		/// </summary>
		public const string TextTemplateLotCount = "{0:N0} lots"; // {0} Should be filled with lot count
		public const string TextTemplatePartCount = "{0:N0} parts"; // {0} Should be filled with part count
		public const string TextTemplateColorCount = "{0:N0} colors"; // {0} Should be filled with color count
		public const string TextTemplateViewCount = "{0:N0} views"; // {0} Should be filled with view count
		public const string TextTemplateDownloadCount = "{0:N0} downloads"; // {0} Should be filled with download count
		public const string TextTemplateLikeCount = "{0:N0} likes"; // {0} Should be filled with like count
		/// <summary>
		/// Shown in the download count label instead of a number when the model cannot be
		/// downloaded.
		/// </summary>
		public const string TextNotDownloadable = "not downloadable";
		
		public const string SlideButtonClass = "image-slide-button";
		public const string ImportTooltipTextDownloadable = "Open this design in Studio";
		public const string ImportTooltipTextViewOnly = "This design is set to display only, and cannot be downloaded";
		public const string GalleryExternalLinkText = "View more details or report in browser";
		private const string k_GalleryModelURLTemplate = "https://www.privinex.com/v3/studio/design.page?idModel={0}";
		public static readonly string GalleryModelRichTextURL = $"{VisualElementUtility.FormatLabelLinkOpeningTag(k_GalleryModelURLTemplate)}View more details or report in browser</u></color></link>";

		[field: VisualElementReference]
		public ScrollView ModelDetailsTabScrollView { get; private set; }
		
		[field: VisualElementReference]
		public Label ModelNameLabel { get; private set; }

		[field: VisualElementReference]
		public VisualElement CreatorAvatarImage { get; private set; }
		
		[field: VisualElementReference]
		public Label CreatorNameLabel { get; private set; }
		
		[field: VisualElementReference]
		public Label PublishDateLabel { get; private set; }
		
		[field: VisualElementReference]
		public Button ImportButton { get; private set; }

		[field: VisualElementReference]
		public Button LikeButton { get; private set; }
		
		[field: VisualElementReference]
		public Label LikeButtonLabel { get; private set; }

		[field: VisualElementReference]
		public VisualElement MainModelImage { get; private set; }
		
		[field: VisualElementReference]
		public Button MainModelImageScrollRightButton { get; private set; }
		
		[field: VisualElementReference]
		public Button MainModelImageScrollLeftButton { get; private set; }
		
		[field: VisualElementReference]
		public ScrollView ImageScrollView { get; private set; }

		[field: VisualElementReference]
		public VisualElement ModelImageList { get; private set; }

		[field: VisualElementReference]
		public Button ModelImageListScrollRightButton { get; private set; }
		
		[field: VisualElementReference]
		public VisualElement ModelImageListScrollRightHideElement { get; private set; }
		
		[field: VisualElementReference]
		public Button ModelImageListScrollLeftButton { get; private set; }

		[field: VisualElementReference]
		public VisualElement ModelImageListScrollLeftHideElement { get; private set; }

		[field: VisualElementReference]
		public VisualElement DescriptionParent { get; private set; }
		
		[field: VisualElementReference]
		public Label LotCountLabel { get; private set; }
		
		[field: VisualElementReference]
		public Label PartCountLabel { get; private set; }
		
		[field: VisualElementReference]
		public Label ColorCountLabel { get; private set; }
		
		[field: VisualElementReference]
		public VisualElement CustomPartMessage { get; private set; }
		
		[field: VisualElementReference]
		public Label ViewCountLabel { get; private set; }
		
		[field: VisualElementReference]
		public Label DownloadCountLabel { get; private set; }
		
		[field: VisualElementReference]
		public Label LikeCountLabel { get; private set; }

		[field: VisualElementReference]
		public Label GalleryExternalLink { get; private set; }

		public IDataViewComponent<ImageSlideData> MainModelImageView { get; }
		
		public ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent> SlideList { get; }

		public ScrollButtonsViewComponent ScrollButtons { get; }
		
		public SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent> ModelImageSlideShow { get; }
		
		/// <summary>
		/// Explicit implementations give interface callers the abstract slide show and description,
		/// while code holding the concrete class keeps the full generic types.
		/// </summary>
		ISlideShowViewComponent<ImageSlideData> IHomeScreenModelDetailsTabViewComponent.ModelImageSlideShow => ModelImageSlideShow;
		
		public WebContentViewComponent ModelDescription { get; }
		
		IWebContentViewComponent IHomeScreenModelDetailsTabViewComponent.ModelDescription => ModelDescription;

		private StudioTooltipManipulator _importButtonTooltip;
		private IHomeScreenModelDetailsTabViewComponent.InitializationData _data;
		private bool _isMyCreation;
		private readonly IExternalLinksService _externalLinksService;

		public IHomeScreenModelDetailsTabViewComponent.InitializationData Data
		{
			get => _data;
			set
			{
				// There is no equality check here, so every assignment, even of the same record,
				// redraws the whole view.
				_data = value;
				UpdateView();
			}
		}

		public bool IsMyCreation
		{
			get => _isMyCreation;
			set
			{
				// Returning early on an unchanged value avoids reapplying the enabled state and
				// the tooltip text.
				if (_isMyCreation == value)
				{
					return;
				}

				_isMyCreation = value;
				UpdateDownloadButtonEnabled();
			}
		}

		public event Action LikeButtonPressed;

		public event Action ImportButtonPressed;

		public HomeScreenModelDetailsTabViewComponent(VisualElement rootElement,
			ImageSlideViewComponent.Factory imageSlideFactory, ITooltipService tooltipService,
			IScrollSettings scrollSettings, IExternalLinksService externalLinksService, IURLOpener urlOpener, IHTMLToVisualElementFormatter formatter)
		{
			// Must run first, because every property read below is one of the element references
			// this call fills from rootElement.
			VisualElementUtility.GetVisualElementReferences(this, rootElement);
			MainModelImageView = new MainImageViewComponent(MainModelImage);
			SlideList =
				new ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent>(ModelImageList,
					imageSlideFactory);
			// The slide show drives the large image from the same thumbnail list that
			// ScrollButtons pages through, so both share ImageScrollView and ModelImageList.
			ModelImageSlideShow = new SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent>(MainModelImageView, MainModelImage,
				MainModelImageScrollLeftButton, MainModelImageScrollRightButton, ImageScrollView, SlideList);
			ScrollButtons = new ScrollButtonsViewComponent(ImageScrollView, ModelImageList, ModelImageListScrollLeftButton, ModelImageListScrollRightButton,
				ModelImageListScrollLeftHideElement, ModelImageListScrollRightHideElement, 0.1f);
			ModelDescription = new WebContentViewComponent(DescriptionParent, formatter);
			LikeButton.clicked += HandleClickLikeButton;
			ImportButton.clicked += HandleClickImportButton;
			ModelDetailsTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
			VisualElementUtility.DisallowChildScrolling(ModelDetailsTabScrollView);
			// Kept in a field because UpdateDownloadButtonEnabled later swaps its text; the count
			// tooltips below are attached to the labels' parents and are not stored.
			_importButtonTooltip = new StudioTooltipManipulator(tooltipService, null);
			ImportButton.AddManipulator(_importButtonTooltip);
			PartCountLabel.parent.AddManipulator(new StudioTooltipManipulator(tooltipService, null));
			LotCountLabel.parent.AddManipulator(new StudioTooltipManipulator(tooltipService, null));
			ColorCountLabel.parent.AddManipulator(new StudioTooltipManipulator(tooltipService, null));
			GalleryExternalLink.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
			GalleryExternalLink.AddManipulator(new LinkClickManipulator(urlOpener));
			// Stays hidden until UpdateView has a model ID to build the link from.
			GalleryExternalLink.style.display = DisplayStyle.None;
			_externalLinksService = externalLinksService;
		}

		private void HandleClickLikeButton()
		{
			LikeButtonPressed?.Invoke();
		}

		private void HandleClickImportButton()
		{
			ImportButtonPressed?.Invoke();
		}

		private void UpdateView()
		{
			ModelNameLabel.text = _data.ModelName;
			CreatorAvatarImage.style.backgroundImage = new StyleBackground(_data.Creator.Avatar);
			CreatorNameLabel.text = _data.Creator.Username;
			// The like count is written twice, on the button label and in the statistics row, from
			// the same template.
			LikeButtonLabel.text = string.Format(TextTemplateLikeCount, _data.LikeCount);
			LikeButton.SetContainsClass("like-button--liked", _data.IsLikedByMe);
			LotCountLabel.text = string.Format(TextTemplateLotCount, _data.LotCount);
			PartCountLabel.text = string.Format(TextTemplatePartCount, _data.PartCount);
			ColorCountLabel.text = string.Format(TextTemplateColorCount, _data.ColorCount);
			CustomPartMessage.style.display = _data.ContainsCustomParts ? DisplayStyle.Flex : DisplayStyle.None;
			ViewCountLabel.text = string.Format(TextTemplateViewCount, _data.ViewCount);
			// A model that cannot be downloaded shows the fixed phrase instead of its download
			// count, even when DownloadCount is nonzero.
			DownloadCountLabel.text = _data.IsDownloadable
				? string.Format(TextTemplateDownloadCount, _data.DownloadCount)
				: TextNotDownloadable;
			LikeCountLabel.text = string.Format(TextTemplateLikeCount, _data.LikeCount);
			// The same relative date text is used either way; only the prefix changes, "Published"
			// for a published model and "Uploaded" otherwise.
			var formattedDateString = FormattingUtility.FormatDateAsTimeSince(_data.PublishDate);
			PublishDateLabel.text = _data.IsPublished ? string.Format(TextTemplatePublishedDatePublished, formattedDateString) : string.Format(TextTemplatePublishedDateNotPublished, formattedDateString);
			UpdateDownloadButtonEnabled();
			GalleryExternalLink.style.display = DisplayStyle.Flex;
			// The gallery page address comes from the external links service under the
			// gallery-model key.
			_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.MOCManagement_GalleryModel, out string baseExternalLink);
			// The "?idModel={0}" suffix puts a placeholder inside the link template, and the next
			// string.Format fills it with the model ID, for example giving idModel=42 for model
			// 42.
			string richTextURL =
				$"{VisualElementUtility.FormatLabelLinkOpeningTag(baseExternalLink + "?idModel={0}")}View more details or report in browser</u></color></link>";
			GalleryExternalLink.text = string.Format(richTextURL, _data.ModelID.ToString());
		}

		private void UpdateDownloadButtonEnabled()
		{
			// Import is allowed when the model is downloadable or belongs to the current user, so
			// a view-only model of one's own still enables the button and shows the downloadable
			// tooltip.
			var isEnabled = _data.IsDownloadable || _isMyCreation;
			ImportButton.SetEnabled(isEnabled);
			_importButtonTooltip.TooltipText = isEnabled ? ImportTooltipTextDownloadable : ImportTooltipTextViewOnly;
		}
	}
}
