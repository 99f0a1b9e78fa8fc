/*
 * Describes one step of the program's start-up: whether the step is critical, whether it needs an
 * internet connection or an optional feature, its initialization type, and how it runs.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.DataModel.Info;

namespace Studio.Startup.Initialization
{
    /// <summary>
    /// One step of the application's start-up.
    /// </summary>
    public interface IInitializationStep
    {
        bool IsCritical { get; }

        bool RequiresInternetConnection { get; }

        OptionalFeature? RequiredFeature { get; }

        InitializationType InitializationType { get; }

        /// <summary>
        /// Runs the step asynchronously and can be cancelled. The progress reporter can be left
        /// out, and then it arrives as null.
        /// </summary>
        UniTask ExecuteAsync(CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null);
    }
}
