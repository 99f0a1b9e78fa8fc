/*
 * Shows one candidate part as a row in the set importer list. The part data is shown as
 * description and ID labels with tooltips, and the ID becomes a clickable link when a catalog URL
 * is present. A rendered thumbnail loads asynchronously and replaces a loading spinner. A click
 * anywhere on the row raises Selected, but a click on the linked ID opens the URL instead, because
 * its handler stops propagation. InitializeImage is meant to run after construction, while the
 * spinner is still visible.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Controls;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Script.Supports;
using Script.Services;
using Cysharp.Threading.Tasks.Triggers;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
	/// <summary>
	/// Value equality over all eight properties, with a hash built from the same fields so it stays
	/// consistent with Equals.
	/// </summary>
	public struct PartItemData : IEquatable<PartItemData>
	{
		/// <summary>
		/// Sentinel rows. Skip has a null CatalogURL and the no-suggestions entry has an empty one,
		/// so both show their ID as plain text with no link.
		/// </summary>
		public static readonly PartItemData SkipReplacingPart = new PartItemData() { ID = "Skip", LDrawFileName = "Skip", Description = "Skip. Don't substitute.", CatalogURL = null, IsCustomPart = false };
		public static readonly PartItemData NoSuggestedReplacementData = new PartItemData() { ID = "No suggestions", LDrawFileName = "No suggestions", Description = "None available.", CatalogURL = "", ImageURL = "", IsCustomPart = false };

		public string LDrawFileName { get; set; }
		public int LDrawColorCodeForPreview { get; set; }
		public int BLColorCodeForPreview { get; set; }
		public string ID { get; set; }
		public string Description { get; set; }
		public string ImageURL { get; set; }
		public string CatalogURL { get; set; }
		public bool IsCustomPart { get; set; }

		public bool Equals( PartItemData other )
		{
			return LDrawFileName == other.LDrawFileName
				   && LDrawColorCodeForPreview == other.LDrawColorCodeForPreview
				   && BLColorCodeForPreview == other.BLColorCodeForPreview
				   && ID == other.ID
				   && Description == other.Description
				   && CatalogURL == other.CatalogURL
				   && ImageURL == other.ImageURL
				   && IsCustomPart == other.IsCustomPart;
		}

		public override bool Equals( object obj )
		{
			if ( obj is PartItemData other )
				return Equals( other );
			return false;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine( LDrawFileName, LDrawColorCodeForPreview, BLColorCodeForPreview, ID, Description, CatalogURL, ImageURL, IsCustomPart );
		}
	}

	public class PartItemViewComponent : IPartItemViewComponent
	{
		public class Factory : PlaceholderFactory<PartItemData, PartItemViewComponent>
		{
		}

		private readonly IURLOpener _urlOpener;
		private readonly ITooltipService _tooltipService;
		private StudioCursorManipulator _cursorLinkManipulator;
		private PartItemData _data;
		private bool _thumbnailIsGenerating;
		private StudioTooltipManipulator _descriptionTooltipManipulator;
		private StudioTooltipManipulator _idTooltipManipulator;
		private readonly IWebCache<Texture2D> _webCache;
		private readonly IThumbnailGenerator _thumbnailGenerator;
		/// <summary>
		/// Width 80 and height 60, passed to the thumbnail generator.
		/// </summary>
		private readonly Vector2Int _thumbnailSize = new Vector2Int( 80, 60 );

		/// <summary>
		/// The order here matters. GetVisualElementReferences fills the attributed properties
		/// before InitializeManipulators attaches to PartID and Description, and the manipulators
		/// must exist before UpdateUI writes their tooltip text. The row ends with the spinner
		/// shown and the image hidden, which InitializeImage reads as "not loaded yet".
		/// </summary>
		public PartItemViewComponent( VisualElement rootElement, PartItemData data, IURLOpener urlOpener, IWebCache<Texture2D> webCache, IThumbnailGenerator thumbnailGenerator, ITooltipService tooltipService )
		{
			RootElement = rootElement;
			this.GetVisualElementReferences( RootElement );
			_urlOpener = urlOpener;
			_webCache = webCache;
			_thumbnailGenerator = thumbnailGenerator;
			_tooltipService = tooltipService;
			InitializeManipulators();
			Data = data;
			RootElement.RegisterCallback<ClickEvent>( OnSelected );
			UpdateUI();
			Image.style.display = DisplayStyle.None;
			LoadingSpinner.style.display = DisplayStyle.Flex;
		}

		[VisualElementReference] public VisualElement Image { get; private set; }
		[VisualElementReference] public Label PartID { get; private set; }
		[VisualElementReference] public Label Description { get; private set; }
		[VisualElementReference] public LoadingSpinner LoadingSpinner { get; private set; }
		public VisualElement RootElement { get; }

		public event Action Selected;

		public PartItemData Data
		{
			get => _data;
			private set => _data = value;
		}

		public async UniTaskVoid InitializeImage( CancellationToken cancellationToken )
		{
			// Repeated calls do nothing while a thumbnail is being generated, or once SetImage has
			// hidden the spinner.
			if ( _thumbnailIsGenerating || LoadingSpinner.style.display.value.Equals( DisplayStyle.None ) )
				return;

			_thumbnailIsGenerating = true;

			Texture2D thumbnail = await _thumbnailGenerator.GetOrGenerateThumbnail( _data.LDrawFileName, _data.LDrawColorCodeForPreview, cancellationToken, _thumbnailSize.x, _thumbnailSize.y, true );
			// On cancellation this throws before SetImage runs, so the spinner stays visible.
			if ( cancellationToken.IsCancellationRequested )
				throw new TaskCanceledException();

			_thumbnailIsGenerating = false;
			SetImage( thumbnail );
		}
		
		private void SetImage( Texture2D image )
		{
			Image.style.backgroundImage = new StyleBackground( image );
			Image.style.display = DisplayStyle.Flex;
			LoadingSpinner.style.display = DisplayStyle.None;
		}
		/// <summary>
		/// Stopping immediate propagation keeps this click from bubbling to the root's OnSelected
		/// handler.
		/// </summary>
		private void OnClickedID( ClickEvent evt )
		{
			evt.StopImmediatePropagation();
			_urlOpener.OpenURL( _data.CatalogURL );
		}
		private void UpdateUI()
		{
			Description.text = _data.Description;
			_descriptionTooltipManipulator.TooltipText = _data.Description;
			UpdatePartID();
		}

		private void UpdatePartID()
		{
			// Custom parts drop the last four characters of the file name, so "abc.dat" shows as
			// "abc". A name shorter than four characters makes the range throw.
			string idText = _data.IsCustomPart ? _data.LDrawFileName[ ..^4 ] : _data.ID;
			_idTooltipManipulator.TooltipText = idText;
			if ( !string.IsNullOrEmpty( _data.CatalogURL ) )
			{
				// The link cursor follows the ID label only while it is a link. The text is
				// wrapped in rich-text link tags whose closing tags are added here.
				_cursorLinkManipulator.target = PartID;
				PartID.RegisterCallback<ClickEvent>( OnClickedID );
				PartID.text = VisualElementUtility.FormatLabelLinkOpeningTag( _data.CatalogURL ) + idText + "</u></color></link>";
			}
			else
			{
				// Detaching the cursor and unregistering the click handler leave a plain,
				// non-clickable label.
				_cursorLinkManipulator.target = null;
				PartID.UnregisterCallback<ClickEvent>( OnClickedID );
				PartID.text = idText;
			}
		}

		private void InitializeManipulators()
		{
			_idTooltipManipulator = new StudioTooltipManipulator( _tooltipService );
			PartID.AddManipulator( _idTooltipManipulator );

			_descriptionTooltipManipulator = new StudioTooltipManipulator( _tooltipService );
			Description.AddManipulator( _descriptionTooltipManipulator );

			// Created with no target; UpdatePartID assigns or clears the target depending on the
			// catalog URL.
			_cursorLinkManipulator = new StudioCursorManipulator( MouseCursorManager.MouseState.Link, false );
		}

		private void OnSelected( ClickEvent evt )
		{
			Selected?.Invoke();
		}
	}
}
