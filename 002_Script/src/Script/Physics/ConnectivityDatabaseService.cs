/*
 * Supplies per-part connection data by giving the shared physics database service the connectivity
 * folder name, the .conn extension, the custom connectivity folder and an optional official
 * connectivity folder. The constructor fills the base class's protected fields and creates three
 * databases on one shared reader queue, then stores itself in Instance. Initialize must run
 * afterwards to build the id-to-path maps that the on-demand loads rely on.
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
    public class ConnectivityDatabaseService : PhysicsDatabaseService<ConnectivityDatabase, IConnectivity, ConnectivityFile>, IConnectivityDatabaseService
    {
        public const string ConnectivityDirectoryName = "connectivity";
        const string k_ConnectivityExtensionName = ".conn";

        readonly CustomConnectivityDirectory _customConnectivityDirectory;
        readonly OfficialBrickConnectivityDirectory _officialBrickConnectivityDirectory;

        /// <summary>
        /// Only the constructor sets this, so it refers to the most recently built service.
        /// </summary>
        public static IConnectivityDatabaseService Instance { get; private set; }

        public override void LoadCustomPhysics()
        {
            LoadPhysicsFromPath(k_ConnectivityExtensionName, _customConnectivityDirectory.Path, _officialBrickConnectivityDirectory?.Path);
        }

        public override void LoadCustomPhysicsFrom(string path)
        {
            // Unlike LoadCustomPhysics, this passes no official folder, so only the given folder
            // is scanned into the custom map.
            LoadPhysicsFromPath(k_ConnectivityExtensionName, path, null);
        }

        /// <summary>
        /// The official folder is injected as optional and may be null; every use of it goes
        /// through ?. for that reason.
        /// </summary>
        [Inject]
        public ConnectivityDatabaseService(IFileSystemService fileSystemService,
            LDrawHomeDirectory lDrawHomeDirectory,
            INewPartsUpdatePathList newPartsUpdatePathList,
            CustomConnectivityDirectory customConnectivityDirectory,
            [Inject(Optional = true)] OfficialBrickConnectivityDirectory officialBrickConnectivityDirectory,
            PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;

            _customConnectivityDirectory = customConnectivityDirectory;
            _officialBrickConnectivityDirectory = officialBrickConnectivityDirectory;

            _defaultDatabase = new ConnectivityDatabase(fileReaderQueue);
            _customDatabase = new ConnectivityDatabase(fileReaderQueue);
            _loadedFileCustomDatabase = new ConnectivityDatabase(fileReaderQueue);
            Instance = this;
        }

        public override void Initialize()
        {
            InitializeModelIdToPathMap(ConnectivityDirectoryName, k_ConnectivityExtensionName, _customConnectivityDirectory.Path, _officialBrickConnectivityDirectory?.Path);
        }
    }
}
