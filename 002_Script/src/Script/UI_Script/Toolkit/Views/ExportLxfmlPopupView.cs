/*
 * Asks which LXFML version to export with, using a two-choice radio group preselected from the
 * stored export preference. Confirm maps the chosen index back to a version, saves it as the new
 * preference, raises Confirmed with the settings and closes; cancel only closes. Close raises
 * Cancelled unless a confirm came first, so every way of closing without confirming counts as a
 * cancel.
 */
using System;
using System.Collections.Generic;
using Script.Preference;
using Script.Services;
using Script.UI_Script.Exporter;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class ExportLxfmlPopupView : PopupView
    {
        private const string k_ExportButtonName = "ExportButton";
        private const string k_CancelButtonName = "CancelButton";
        private const string k_HeaderInfoButtonName = "HeaderInfoButton";
        private const string k_RadioButtonGroupName = "VersionRadioButtonGroup";

        private const string choice_V50 = "Legacy LDD compatible (v5.0)";
        private const string choice_V70 = "All other uses (v7.0)";
        
        /// <summary>
        /// Indices into the choices list set below. The order of choice_V50 and choice_V70 there
        /// must match these values.
        /// </summary>
        public const int RadioButtonV50 = 0;
        public const int RadioButtonV70 = 1;
        
        public event Action<LXFMLExportSettings> Confirmed;
        public event Action Cancelled;
        
        public readonly Button ExportButton;
        public readonly Button CancelButton;
        public readonly Button HeaderInfoButton;
        
        public readonly RadioButtonGroup RadioButtonGroup;

        private readonly IModelExportPreferences _modelExportPreferences;
        /// <summary>
        /// Set just before Close in OnClickConfirm, so the Close override can tell a confirm from a
        /// cancel. It is never reset.
        /// </summary>
        private bool _confirmed;

        /// <inheritdoc />
        public ExportLxfmlPopupView(IViewRoot viewRoot, IShadowRoot shadowRoot, ITooltipService tooltipService, IModelExportPreferences modelExportPreferences) : base(viewRoot, shadowRoot)
        {
            ExportButton = VisualElement.Q<Button>(k_ExportButtonName);
            CancelButton = VisualElement.Q<Button>(k_CancelButtonName);
            HeaderInfoButton = VisualElement.Q<Button>(k_HeaderInfoButtonName);
            RadioButtonGroup = VisualElement.Q<RadioButtonGroup>(k_RadioButtonGroupName);
            ExportButton.clicked += OnClickConfirm;
            CancelButton.clicked += OnClickCancel;
            // A tooltip with no text or shortcut. allowClick lets the info button keep receiving
            // clicks while the tooltip is shown.
            HeaderInfoButton.AddManipulator(new StudioTooltipManipulator(tooltipService, allowClick: true));

            _modelExportPreferences = modelExportPreferences;
            
            RadioButtonGroup.choices = new List<string>()
            {
                choice_V50,
                choice_V70
            };

            // Any stored version other than these two throws here, at construction.
            RadioButtonGroup.value = _modelExportPreferences.LXFMLExportVersion.Value switch
            {
                LXFMLVersion.Version5_0 => RadioButtonV50,
                LXFMLVersion.Version7_0 => RadioButtonV70,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        void OnClickConfirm()
        {
            // Any index other than 0 or 1 throws.
            var version = RadioButtonGroup.value switch
            {
                RadioButtonV50 => LXFMLVersion.Version5_0,
                RadioButtonV70 => LXFMLVersion.Version7_0,
                _ => throw new ArgumentOutOfRangeException()
            };

            var settings = new LXFMLExportSettings()
            {
                Version = version
            };
            // The chosen version is saved before Confirmed fires, so listeners already see the new
            // preference.
            _modelExportPreferences.LXFMLExportVersion.Value = version;

            _confirmed = true;
            Confirmed?.Invoke(settings);
            Close();
        }

        void OnClickCancel()
        {
            Close();
        }

        public override void Close()
        {
            // A close after a confirm is no cancel.
            if (!_confirmed)
                Cancelled?.Invoke();
            base.Close();
        }

        /// <summary>
        /// Zenject placeholder factory, so the container can create the popup with its injected
        /// dependencies.
        /// </summary>
        public class Factory : PlaceholderFactory<ExportLxfmlPopupView> {}
    }
}
