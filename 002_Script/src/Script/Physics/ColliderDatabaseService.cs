/*
 * Supplies per-part collision shapes by giving the shared physics database service the collider
 * folder name, the .col extension, the custom collider folder and an optional official collider
 * folder. The constructor fills the base class's protected fields and creates its three databases,
 * which share one reader queue, then stores itself in Instance. Initialize must run afterwards to
 * build the id-to-path maps, or no lookup can queue a read.
 */
using System.IO;
using Script.Supports;
using Script.Supports.StudioPath;
using Studio.Application.Services;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Zenject;

namespace Script.Physics
{
    public class ColliderDatabaseService : PhysicsDatabaseService<ColliderDatabase, ICollider, ColliderFile>, IColliderDatabaseService
    {
        public const string ColliderDirectoryName = "collider";
        const string k_ColliderExtensionName = ".col";

        readonly CustomColliderDirectory _customColliderDirectory;
        readonly OfficialBrickColliderDirectory _officialColliderDirectory;

        /// <summary>
        /// Set by the constructor, so it refers to the most recently built service; the setter is
        /// public.
        /// </summary>
        public static IColliderDatabaseService Instance { get; set; }

        public override void LoadCustomPhysics()
        {
            // The official folder is injected as optional and may be null, in which case only the
            // custom folder is scanned.
            LoadPhysicsFromPath(k_ColliderExtensionName, _customColliderDirectory.Path, _officialColliderDirectory?.Path);
        }

        public override void LoadCustomPhysicsFrom(string path)
        {
            // Scans the given folder into the custom map. Entries are added with TryAdd, so an id
            // that is already mapped keeps its earlier path.
            LoadPhysicsFromPath(k_ColliderExtensionName, path, _officialColliderDirectory?.Path);
        }

        [Inject]
        public ColliderDatabaseService(IFileSystemService fileSystemService,
            LDrawHomeDirectory lDrawHomeDirectory,
            INewPartsUpdatePathList newPartsUpdatePathList,
            CustomColliderDirectory customColliderDirectory,
            [Inject(Optional = true)] OfficialBrickColliderDirectory officialColliderDirectory,
            PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;

            _customColliderDirectory = customColliderDirectory;
            _officialColliderDirectory = officialColliderDirectory;

            _defaultDatabase = new ColliderDatabase(fileReaderQueue);
            _customDatabase = new ColliderDatabase(fileReaderQueue);
            _loadedFileCustomDatabase = new ColliderDatabase(fileReaderQueue);
            Instance = this;
        }

        public override void Initialize()
        {
            InitializeModelIdToPathMap(ColliderDirectoryName, k_ColliderExtensionName,
                _customColliderDirectory.Path, _officialColliderDirectory?.Path);
        }
    }
}
