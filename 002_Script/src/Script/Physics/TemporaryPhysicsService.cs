using Studio.Application.Services.Physics;

namespace Script.Physics
{
    /// <summary>
    /// Hands the physics file parser to code that is not built by the container (the file loader).
    /// </summary>
    public class TemporaryPhysicsService
    {
        public static IPhysicsLoadingService Instance { get; private set; }

        public TemporaryPhysicsService(IPhysicsLoadingService physicsLoadingService)
        {
            Instance = physicsLoadingService;
        }
    }
}
