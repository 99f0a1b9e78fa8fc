/*
 * Holds the ordered lists of startup step types for the application, as Type arrays of the kind
 * InjectingInitializationSequence accepts as its step order. Two lists are kept, one for the
 * Studio build and one for the Partner build, and the public property hands out the Studio list.
 */
using System;
using Studio.Startup.Initialization.Steps;
using Studio.Application.Signals;

namespace Studio.Startup.Initialization
{
    public static class DefaultAppInitializationOrder
    {
        /// <summary>
        /// The Studio order opens by firing the application start signal and ends by loading the
        /// build mode scene. The array order is the order in which steps are created and listed, so
        /// moving an entry moves its step.
        /// </summary>
        private static readonly Type[] StudioStepInitializationOrder =
        {
            typeof(FireSignalStep<ApplicationStartSignal>),
            typeof(LoadPatchInfoStep),
            typeof(LoadCriticalNotificationsStep),
            typeof(LoadBackendAPIStatusStep), // Critical Prerequisite
            typeof(CheckUnityAnalyticsConsentStep),

            // These steps shut down the app and don't apply to Partner code branch or headless
            typeof(ApplyPatcherUpdateStep),
            typeof(CheckAndShowAPIStatusPopupStep), // Critical Prerequisite
            typeof(ShowCriticalNotificationsStep),
            typeof(PromptForApplicationUpdateStep),
            typeof(CheckAndUpdateReplaceInfoStep),
            typeof(CheckAndDownloadNewPartsUpdateStep),
            typeof(CheckAndUpdateContestPalettesStep),

            typeof(RemoveOutdatedPartUpdatesStep),
            typeof(LoadAvailableBricksInfoStep), // Prerequisite
            typeof(RefreshPhysicsDatabaseStep),
            typeof(InitializePartRevisionInfoServiceStep),
            typeof(SetSuggestedQualityLevelOnFirstRunStep),
            typeof(LoadBuildModeSceneStep)
        };

        /// <summary>
        /// The Partner order has none of the patcher, notification, API status popup or update
        /// prompt steps. It starts with PartnerConfigSetupStep and places the two official palette
        /// steps directly ahead of LoadAvailableBricksInfoStep.
        /// </summary>
        private static readonly Type[] PartnerStepInitializationOrder =
        {
            typeof(PartnerConfigSetupStep),
            typeof(LoadBackendAPIStatusStep),
            typeof(CheckUnityAnalyticsConsentStep),
            typeof(RemoveOutdatedPartUpdatesStep),
            typeof(UpdateOfficialBricksPaletteStep),
            typeof(LoadOfficialBricksPaletteStep), // Just before Loading Available Parts for UI
            typeof(LoadAvailableBricksInfoStep),
            typeof(RefreshPhysicsDatabaseStep),
            typeof(InitializePartRevisionInfoServiceStep),
            typeof(SetSuggestedQualityLevelOnFirstRunStep),
            typeof(LoadBuildModeSceneStep),
        };

        /// <summary>
        /// Returns the static array itself, not a copy, so a caller that writes into it changes the
        /// order for every later reader.
        /// </summary>
        public static Type[] StepInitializationOrder => StudioStepInitializationOrder;
    }
}
