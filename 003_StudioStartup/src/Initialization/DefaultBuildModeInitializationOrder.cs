/*
 * Lists the build mode startup steps, ending with the signal that build mode is fully loaded. The
 * Studio and Partner lists match except for one step: Studio runs
 * ShowWelcomeScreenOrOpenEmptyFileStep where Partner runs OpenEmptyFileStep. The property returns
 * the Studio list.
 */
using System;
using Studio.Application.Signals;
using Studio.Startup.Initialization.Steps;

namespace Studio.Startup.Initialization
{
    public class DefaultBuildModeInitializationOrder
    {
        /// <summary>
        /// Both queue steps come before OpenFilesFromQueueStep, and ClearNGUISelectionStep is
        /// placed ahead of all three file steps.
        /// </summary>
        private static readonly Type[] StudioStepInitializationOrder =
        {
            typeof(LogStartActionStep),
            typeof(InitializeBuildingPaletteStep),
            typeof(StartListeningForLauncherStep),
            typeof(ClearNGUISelectionStep), // Prereq for opening first file

            typeof(QueueRecoveredFilesStep),
            typeof(QueueFilesFromCommandLineArgumentsStep),
            typeof(OpenFilesFromQueueStep),
            typeof(ShowWelcomeScreenOrOpenEmptyFileStep),
            typeof(FireSignalStep<BuildModeFullyLoadedSignal>)
        };

        private static readonly Type[] PartnerStepInitializationOrder =
        {
            typeof(LogStartActionStep),
            typeof(InitializeBuildingPaletteStep),
            typeof(StartListeningForLauncherStep),
            typeof(ClearNGUISelectionStep), // Prereq for opening first file

            typeof(QueueRecoveredFilesStep),
            typeof(QueueFilesFromCommandLineArgumentsStep),
            typeof(OpenFilesFromQueueStep),
            typeof(OpenEmptyFileStep),
            typeof(FireSignalStep<BuildModeFullyLoadedSignal>)
        };

        /// <summary>
        /// Like the app order, this hands out the shared static array rather than a copy.
        /// </summary>
        public static Type[] StepInitializationOrder => StudioStepInitializationOrder;
    }
}
