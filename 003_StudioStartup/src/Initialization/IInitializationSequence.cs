using System.Collections.Generic;

namespace Studio.Startup.Initialization
{
    /// <summary>
    /// The ordered steps of a start-up.
    /// </summary>
    public interface IInitializationSequence
    {
        List<IInitializationStep> GetSteps();
    }
}
