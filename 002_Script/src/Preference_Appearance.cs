/*
 * Edits appearance preferences through staged copies. UpdateComponents reads the current
 * Preferences values into private fields and widgets, and each widget handler changes only its
 * field and flags the window as changed. HandleApply writes the fields back when the preferences
 * window reports OK. The background color is the exception: the color picker writes each change
 * straight to Preferences as a live preview, so the cancel paths restore it. Start must run
 * UpdateComponents before InitEventListener, and OnDestroy removes the static window events
 * subscribed there.
 */
using UnityEngine;

public class Preference_Appearance : MonoBehaviour {
	/// <summary>
	/// Placeholder until UpdateComponents copies the stored level in Start.
	/// </summary>
	private int _renderQualityLevel = -1;

	private Color _backgroundColor;

	[SerializeField]
	private UIEventListener _backgroundColorEventListener;

	[SerializeField]
	private UISprite _backgroundColorSprite;

	[SerializeField]
	private SBButton _buildingPaletteHorizontalLayoutButton;

	[SerializeField]
	private SBButton _buildingPaletteVerticalLayoutButton;

	[SerializeField]
	private Texture2D _defaultRotationGizmoTexture;

	[SerializeField]
	private Texture2D _defaultMoveGizmoTexture;

	[SerializeField]
	private SBButton _duplexGroundCheckBox;

	[SerializeField]
	private SBButton _gizmoSizeDefaultButton;

	[SerializeField]
	private SBButton _gizmoSizeLargeButton;

	[SerializeField]
	private UITexture _gizmoSizeMoveToolPreview;

	[SerializeField]
	private UITexture _gizmoSizeRotationToolPreview;

	[SerializeField]
	private Texture2D _largeRotationGizmoTexture;

	[SerializeField]
	private Texture2D _largeMoveGizmoTexture;

	[SerializeField]
	private SBButton _maxFrameRate30RadioButton;

	[SerializeField]
	private SBButton _maxFrameRate60RadioButton;

	/// <summary>
	/// Background color as it was when UpdateComponents ran; HandleCancel puts it back because the
	/// picker may have changed Preferences live.
	/// </summary>
	private Color _originalBackgroundColor;

	[SerializeField]
	private SBButton _outlineEdgeCheckBox;

	private Preferences _preferences;

	[SerializeField]
	private PreferencesWindow _preferencesWindow;

	[SerializeField]
	private UIScrollBar _renderingQualitySlider;

	private bool _showOriginIndicator;

	[SerializeField]
	private SBButton _showOriginIndicatorToggle;

	private bool _useMaxFrameRate60;

	private bool _useDuplexGround;

	private bool _useLargeGizmo;

	private bool _useOutlineEdge;

	private bool _useVerticalBuildingPalette;

	private void HandleApply() {
		_preferences.Appearance.RenderingQuality.Value = _renderQualityLevel;
		_preferences.Appearance.BackGroundColor.Value = _backgroundColor;
		_preferences.Appearance.OutlineEdge.Value = _useOutlineEdge;
		_preferences.Appearance.DuplexGround.Value = _useDuplexGround;
		_preferences.LayoutInfo.IsUseVerticalBuildingPalette = _useVerticalBuildingPalette;
		_preferences.Appearance.UseMaxFrameRate60.Value = _useMaxFrameRate60;
		// Only a real change of the origin indicator setting is reported to analytics, so pressing
		// OK with it untouched sends no event.
		if (_showOriginIndicator != _preferences.Appearance.ShowOriginIndicator.Value) {
			Script.PriviNex.Analytics.EventTrackingHelper.Instance.ReportAnalyticsEvent(
				new Script.PriviNex.Analytics.ToggleOriginIndicatorAnalyticsEvent(_showOriginIndicator));
			_preferences.Appearance.ShowOriginIndicator.Value = _showOriginIndicator;
		}

		_preferences.Appearance.UseLargeGizmo.Value = _useLargeGizmo;
	}

	/// <summary>
	/// Only the background color is reverted, because the other settings are never written to
	/// Preferences before OK and discarding the staged fields is enough.
	/// </summary>
	private void HandleCancel() {
		_preferences.Appearance.BackGroundColor.Value = _originalBackgroundColor;
	}

	private void OnDestroy() {
		PreferencesWindow.onOkay -= HandleApply;
		PreferencesWindow.onCancel -= HandleCancel;
	}

	private void Start() {
		// Must be set before UpdateComponents and the handlers, which all dereference it.
		_preferences = Preferences.Instance;
		UpdateComponents();
		InitEventListener();
	}

	/// <summary>
	/// Keeps the two mutually exclusive gizmo-size buttons and both preview textures in step with
	/// _useLargeGizmo.
	/// </summary>
	private void UpdateGizmoSize() {
		_gizmoSizeDefaultButton.IsChecked = !_useLargeGizmo;
		_gizmoSizeLargeButton.IsChecked = _useLargeGizmo;

		if (_useLargeGizmo) {
			_gizmoSizeRotationToolPreview.mainTexture = _largeRotationGizmoTexture;
			_gizmoSizeMoveToolPreview.mainTexture = _largeMoveGizmoTexture;
		}
		else {
			_gizmoSizeRotationToolPreview.mainTexture = _defaultRotationGizmoTexture;
			_gizmoSizeMoveToolPreview.mainTexture = _defaultMoveGizmoTexture;
		}
	}

	private void UpdateComponents() {
		_backgroundColorSprite.color = _preferences.Appearance.BackGroundColor.Value;

		// The swatch is drawn opaque even when the stored color has alpha below 1, while
		// _backgroundColor below keeps the stored alpha until the picker confirms a new color.
		if (_backgroundColorSprite.color.a < 1f) {
			_backgroundColorSprite.color = new Color(_backgroundColorSprite.color.r,
				_backgroundColorSprite.color.g,
				_backgroundColorSprite.color.b,
				1f);
		}

		_outlineEdgeCheckBox.IsChecked = _preferences.Appearance.OutlineEdge.Value;
		_duplexGroundCheckBox.IsChecked = _preferences.Appearance.DuplexGround.Value;
		_buildingPaletteHorizontalLayoutButton.IsChecked = !_preferences.LayoutInfo.IsUseVerticalBuildingPalette;
		_buildingPaletteVerticalLayoutButton.IsChecked = _preferences.LayoutInfo.IsUseVerticalBuildingPalette;
		// Stored quality levels 0 to 4 map onto the slider's 0 to 1 range; for example, level 3
		// gives 0.75.
		_renderingQualitySlider.value = _preferences.Appearance.RenderingQuality.Value / 4f;
		_maxFrameRate30RadioButton.IsChecked = !_preferences.Appearance.UseMaxFrameRate60.Value;
		_maxFrameRate60RadioButton.IsChecked = _preferences.Appearance.UseMaxFrameRate60.Value;
		_showOriginIndicatorToggle.IsChecked = _preferences.Appearance.ShowOriginIndicator.Value;

		_originalBackgroundColor = _backgroundColor = _preferences.Appearance.BackGroundColor.Value;
		_useOutlineEdge = _preferences.Appearance.OutlineEdge.Value;
		_renderQualityLevel = _preferences.Appearance.RenderingQuality.Value;
		_useVerticalBuildingPalette = _preferences.LayoutInfo.IsUseVerticalBuildingPalette;
		_useDuplexGround = _preferences.Appearance.DuplexGround.Value;
		_useMaxFrameRate60 = _preferences.Appearance.UseMaxFrameRate60.Value;
		_showOriginIndicator = _preferences.Appearance.ShowOriginIndicator.Value;
		_useLargeGizmo = _preferences.Appearance.UseLargeGizmo.Value;

		UpdateGizmoSize();
	}

	private void InitEventListener() {
		// Each click opens a new picker seeded with the staged color, and prevColor is captured
		// per click so that picker's cancel restores exactly that color.
		_backgroundColorEventListener.onClick += obj => {
			var prevColor = _backgroundColor;
			var picker = ColorPickerDialog.Instantiate(prevColor);

			// Live preview: every change goes straight to Preferences, not to the staged field.
			picker.onColorChange += color => {
				_preferences.Appearance.BackGroundColor.Value = color;
			};

			// Confirming stages the color, forced opaque, for HandleApply; Preferences already
			// holds the last previewed value.
			picker.onOkay += color => {
				if (color.a < 1f) {
					color.a = 1f;
				}

				_backgroundColorSprite.color = color;
				_backgroundColor = color;
			};

			// Undoes the live preview by writing back the color that was staged when this picker
			// opened.
			picker.onCancel += () => {
				_preferences.Appearance.BackGroundColor.Value = prevColor;
				if (_preferencesWindow != null) {
					_preferencesWindow.IsChanged = true;
				}
			};
		};

		// Checkbox handlers flip the staged flag and then set IsChecked from it, so the box always
		// reflects the field.
		EventDelegate.Add(_outlineEdgeCheckBox.onClick, () => {
			_useOutlineEdge = !_useOutlineEdge;
			_outlineEdgeCheckBox.IsChecked = _useOutlineEdge;
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});

		// The paired layout buttons act as a radio group: each click sets the flag outright and
		// updates both buttons.
		EventDelegate.Add(_buildingPaletteHorizontalLayoutButton.onClick, () => {
			_useVerticalBuildingPalette = false;
			_buildingPaletteHorizontalLayoutButton.IsChecked = !_useVerticalBuildingPalette;
			_buildingPaletteVerticalLayoutButton.IsChecked = _useVerticalBuildingPalette;
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_buildingPaletteVerticalLayoutButton.onClick, () => {
			_useVerticalBuildingPalette = true;
			_buildingPaletteHorizontalLayoutButton.IsChecked = !_useVerticalBuildingPalette;
			_buildingPaletteVerticalLayoutButton.IsChecked = _useVerticalBuildingPalette;
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_renderingQualitySlider.onChange, () => {
			// Inverse of the mapping in UpdateComponents, rounded to the nearest level; for
			// example, a slider value of 0.6 gives 2.4 and so level 2.
			_renderQualityLevel = Mathf.RoundToInt(_renderingQualitySlider.value * 4f);
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_duplexGroundCheckBox.onClick, () => {
			_useDuplexGround = !_useDuplexGround;
			_duplexGroundCheckBox.IsChecked = _useDuplexGround;
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_maxFrameRate30RadioButton.onClick, () => {
			_useMaxFrameRate60 = false;
			_maxFrameRate30RadioButton.IsChecked = !_useMaxFrameRate60;
			_maxFrameRate60RadioButton.IsChecked = _useMaxFrameRate60;
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_maxFrameRate60RadioButton.onClick, () => {
			_useMaxFrameRate60 = true;
			_maxFrameRate30RadioButton.IsChecked = !_useMaxFrameRate60;
			_maxFrameRate60RadioButton.IsChecked = _useMaxFrameRate60;

			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_showOriginIndicatorToggle.onClick, () => {
			_showOriginIndicator = !_showOriginIndicator;
			_showOriginIndicatorToggle.IsChecked = _showOriginIndicator;
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		// These events are static, so the handlers stay subscribed until OnDestroy removes them.
		PreferencesWindow.onOkay += HandleApply;
		PreferencesWindow.onCancel += HandleCancel;
		InitGizmoSizeEventHandler();
	}

	private void InitGizmoSizeEventHandler() {
		// The gizmo size buttons act as a radio pair, and UpdateGizmoSize refreshes both buttons
		// and the previews.
		EventDelegate.Add(_gizmoSizeDefaultButton.onClick, () => {
			_useLargeGizmo = false;
			UpdateGizmoSize();
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
		EventDelegate.Add(_gizmoSizeLargeButton.onClick, () => {
			_useLargeGizmo = true;
			UpdateGizmoSize();
			if (_preferencesWindow != null) {
				_preferencesWindow.IsChanged = true;
			}
		});
	}
}
