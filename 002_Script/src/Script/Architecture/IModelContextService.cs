using Script.Services.ModelContextService;

namespace Script.Architecture
{
    /// <summary>
    /// Counts of the loaded model: colliders, connection points, bricks and steps.
    /// </summary>
    public interface IModelContextService
    {
        ModelContext GetLoadedModelContext();
    }
}
