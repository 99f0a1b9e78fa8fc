/*
 * Bundles the inputs for a COLLADA export into an immutable configuration value, and a factory
 * turns that value into export jobs: either a plain ColladaExportJob or a
 * ColladaForRenderExportJob that also carries renderer settings. The factory receives the color
 * library and part-out service once and hands the same two instances to every job it builds.
 * Callers pass only per-export data: mesh directory, camera, configuration and progress sink. The
 * render job runs its base constructor first and only then applies renderer-driven changes to the
 * inherited LdrawFile and flags. Alongside these sit an LXFML settings value and a Unity asset
 * that holds one thumbnail texture per part category.
 */
using System;
using Newtonsoft.Json.Linq;
using Script.Render;
using Script.Services.WantedLists;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.LcadPath.LDraw;
using Script.Utilities;

namespace Script.UI_Script.Exporter {


//================ ColladaExportJobConfiguration.cs =================



public struct ColladaExportJobConfiguration
{
    /// <summary>
    /// Only the constructor sets these readonly fields, so a configuration cannot change after a
    /// job receives it. Copying the struct copies the flags and path, but the LDrawFile and JObject
    /// copies still point to the same shared objects.
    /// </summary>
    public readonly string OutputFilePath;
    public readonly LDrawFile LDrawFile;
    public readonly JObject LoadedColladaMeshInfo;
    public readonly bool IsClockwise;
    public readonly bool IsRightHanded;
    public readonly bool ShowLogoOnStud;

    /// <summary>
    /// The three flags default to true here. A default(ColladaExportJobConfiguration) or a
    /// parameterless new skips this constructor, leaving all three flags false and every reference
    /// null.
    /// </summary>
    public ColladaExportJobConfiguration(string outputFilePath, LDrawFile lDrawFile, JObject loadedColladaMeshInfo,
        bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud = true)
    {
        OutputFilePath = outputFilePath;
        LDrawFile = lDrawFile;
        LoadedColladaMeshInfo = loadedColladaMeshInfo;
        IsClockwise = isClockwise;
        IsRightHanded = isRightHanded;
        ShowLogoOnStud = showLogoOnStud;
    }
}


//================ ColladaExportJobFactory.cs =================



public class ColladaExportJobFactory : IColladaExportJobFactory
{
    /// <summary>
    /// Injected once and passed unchanged into every job made by Create and CreateForRender, so all
    /// jobs from one factory share these service instances.
    /// </summary>
    private readonly IColorLibrary _colorLibrary;
    private readonly IPartOutService _partOutService;

    public ColladaExportJobFactory(IColorLibrary colorLibrary, IPartOutService partOutService)
    {
        _colorLibrary = colorLibrary;
        _partOutService = partOutService;
    }

    /// <summary>
    /// Builds a new job on every call with nothing cached, so two calls with identical arguments
    /// give two independent jobs.
    /// </summary>
    public IColladaExportJob Create(string colladaMeshDirectory, CameraInformation cameraInformation,
        ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate)
    {
        return new ColladaExportJob(colladaMeshDirectory, cameraInformation, colladaExportConfiguration, progressUpdate,
            _colorLibrary, _partOutService);
    }

    /// <summary>
    /// Differs from Create only by the extra renderer configuration, which only the render job
    /// subclass accepts.
    /// </summary>
    public IColladaExportJob CreateForRender(string colladaMeshDirectory, CameraInformation cameraInformation,
        KOGRendererConfig rendererConfiguration, ColladaExportJobConfiguration colladaExportConfiguration,
        IProgress<BasicProgressData> progressUpdate)
    {
        return new ColladaForRenderExportJob(colladaMeshDirectory, cameraInformation, rendererConfiguration,
            colladaExportConfiguration, progressUpdate, _colorLibrary, _partOutService);
    }
}


//================ ColladaForRenderExportJob.cs =================



public class ColladaForRenderExportJob : ColladaExportJob
{
    public ColladaForRenderExportJob(string colladaMeshDirectory, CameraInformation cameraInformation,
        KOGRendererConfig renderConfig, ColladaExportJobConfiguration exportConfig,
        IProgress<BasicProgressData> progressUpdate, IColorLibrary colorLibrary,
        IPartOutService partOutService) : base(colladaMeshDirectory, cameraInformation, exportConfig,
        progressUpdate,
        colorLibrary, partOutService)
    {
        // The base constructor has already finished with exportConfig before this runs, so work
        // done there could not have seen this render configuration.
        RenderConfig = renderConfig;
        // The check needs both flags true: IsAnim true with Anim_IsShowBuildingSeq false leaves
        // LdrawFile as the base constructor left it. The replacement is built from
        // exportConfig.LDrawFile, the configuration's own file, using the building-sequence type
        // from the render config.
        if (RenderConfig.IsAnim && RenderConfig.Anim_IsShowBuildingSeq)
        {
            LdrawFile = AnimatedRenderUtility.CreateLDrawFileForAnimation(exportConfig.LDrawFile,
                RenderConfig.Anim_BuildingSeqType);
        }

        // Set unconditionally, so every render job has IsForEyeSight true, whatever the animation
        // settings.
        IsForEyeSight = true;
    }

    /// <summary>
    /// The result comes from the render configuration alone, so the configuration's ShowLogoOnStud
    /// field plays no part in what this override returns.
    /// </summary>
    protected override bool IsShowLogoOnStud()
    {
        return RenderConfig.IsUsingLegoLogoOnStud;
    }
}


//================ LXFMLExportSettings.cs =================



public struct LXFMLExportSettings
{
    /// <summary>
    /// The only setting carried, so a default instance holds default(LXFMLVersion).
    /// </summary>
    public LXFMLVersion Version { get; set; }
}

}

namespace Script.UI_Script.BuildingPalette {


//================ CategoryThumbnailsManagerScriptableObject.cs =================


using UnityEngine;

/// <summary>
/// Lets instances be created from the Unity editor's Assets &gt; Create menu under
/// ScriptableObjects, suggesting "Data" as the asset file name, with order 1 setting its place
/// among menu entries.
/// </summary>
[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/CategoryThumbnailsManagerScriptableObject", order = 1)]
public class CategoryThumbnailsManagerScriptableObject : ScriptableObject
{
    /// <summary>
    /// Unity serializes each public Texture2D, and values are assigned in the Inspector; a field
    /// left unassigned is null at run time. Stored values are matched by field name, so renaming a
    /// field loses the texture already assigned to it in existing assets.
    /// </summary>
    public Texture2D Brick;
    public Texture2D Brick_Round;
    public Texture2D Cone;
    public Texture2D Brick_Modified;
    public Texture2D Arch;
    public Texture2D Slope;
    public Texture2D Slope_Inverted;
    public Texture2D Wedge;
    public Texture2D Slope_Curved;
    public Texture2D Plate;
    public Texture2D Plate_Round;
    public Texture2D Plate_Modified;
    public Texture2D Bracket;
    public Texture2D Wedge_Plate;
    public Texture2D Tile;
    public Texture2D Tile_Round;
    public Texture2D Tile_Modified;
    public Texture2D Panel;
    public Texture2D Cylinder;
    public Texture2D Technic;
    public Texture2D Technic_Brick;
    public Texture2D Technic_Plate;
    public Texture2D Technic_Liftarm;
    public Texture2D Technic_Panel;
    public Texture2D Technic_Disk;
    public Texture2D Technic_Linker;
    public Texture2D Technic_Pin;
    public Texture2D Technic_Axle;
    public Texture2D Technic_Connector;
    public Texture2D Technic_Link;
    public Texture2D Technic_Steering;
    public Texture2D Technic_Functional;
    public Texture2D Technic_Gear;
    public Texture2D Technic_ShockAbsorber;
    public Texture2D Technic_FlexCable;
    public Texture2D Bar;
    public Texture2D Antenna;
    public Texture2D Dish;
    public Texture2D Hinge;
    public Texture2D DoorAndWindow;
    public Texture2D Door;
    public Texture2D Door_Frame;
    public Texture2D Window;
    public Texture2D Window_GlassAndShutter;
    public Texture2D Building;
    public Texture2D Fence;
    public Texture2D Stairs;
    public Texture2D Support;
    public Texture2D Roof;
    public Texture2D Ladder;
    public Texture2D Crane;
    public Texture2D Object;
    public Texture2D Container;
    public Texture2D EnergyEffect;
    public Texture2D Flag;
    public Texture2D FoodAndDrink;
    public Texture2D Tap;
    public Texture2D Rock;
    public Texture2D Ball;
    public Texture2D Ring;
    public Texture2D Hook;
    public Texture2D Slide;
    public Texture2D ProjectileLauncher;
    public Texture2D Sports;
    public Texture2D Accessory_HumanTool;
    public Texture2D Flexible;
    public Texture2D Chain;
    public Texture2D Hose;
    public Texture2D Hose_Ribbed7mm;
    public Texture2D Hose_Rigid3mm;
    public Texture2D Hose_SoftAxle;
    public Texture2D StringAndNet;
    public Texture2D Functional;
    public Texture2D Turntable;
    public Texture2D Pneumatic;
    public Texture2D StringReelOrWinch;
    public Texture2D Motor_NonElectric;
    public Texture2D Vehicle_AirAndSea;
    public Texture2D Aircraft;
    public Texture2D Cockpit;
    public Texture2D Propeller;
    public Texture2D Tail;
    public Texture2D Wing;
    public Texture2D Boat;
    public Texture2D Vehicle_Land;
    public Texture2D Vehicle_Base;
    public Texture2D Vehicle;
    public Texture2D Vehicle_Mudguard;
    public Texture2D Wheel;
    public Texture2D Wheel_Accessory;
    public Texture2D TireAndTread;
    public Texture2D WheelAndTireAssembly;
    public Texture2D Train;
    public Texture2D Train_Track;
    public Texture2D RidingCycle;
    public Texture2D RoadSign;
    public Texture2D WindScreen;
    public Texture2D Baseplate;
    public Texture2D Baseplate_Road;
    public Texture2D Baseplate_Raised;
    public Texture2D Animal;
    public Texture2D Animal_Accessory;
    public Texture2D Animal_Air;
    public Texture2D Animal_BodyPart;
    public Texture2D Animal_Dinosaur;
    public Texture2D Animal_Land;
    public Texture2D Animal_Water;
    public Texture2D Plant;
    public Texture2D Plant_Tree;
    public Texture2D Minifigure_Head;
    public Texture2D Minifigure_Hair;
    public Texture2D Minifigure_Head_Modified;
    public Texture2D Minifigure_Headgear;
    public Texture2D Minifigure_HeadgearAccessory;
    public Texture2D MiniDoll_Head;
    public Texture2D MiniDoll_Hair;
    public Texture2D Minifigure_Body;
    public Texture2D Minifigure_Torso;
    public Texture2D Minifigure_TorsoAssembly;
    public Texture2D Minifigure_BodyPart;
    public Texture2D Minifigure_BodyWear;
    public Texture2D MiniDoll_TorsoAssembly;
    public Texture2D MiniDoll_BodyPart;
    public Texture2D Minifigure_Legs;
    public Texture2D Minifigure_Legs_Modified;
    public Texture2D MiniDoll_LegAssembly;
    public Texture2D MinifigureAccessories;
    public Texture2D Minifigure_Utensil;
    public Texture2D Minifigure_Weapon;
    public Texture2D Minifigure_Shield;
    public Texture2D Friends;
    public Texture2D BuildableFigure;
    public Texture2D Bionicle;
    public Texture2D Bionicle_Mask;
    public Texture2D HeroFactory;
    public Texture2D LargeFigurePart;
    public Texture2D Technic_FigureAccessory;
    public Texture2D Electric;
    public Texture2D Electric_BatteryBox;
    public Texture2D Electric_LightAndSound;
    public Texture2D Electric_Motor;
    public Texture2D Electric_Programmable;
    public Texture2D Electric_Train;
    public Texture2D RetiredAndMiscellaneous;
    public Texture2D Arm;
    public Texture2D Belville;
    public Texture2D Conveyor;
    public Texture2D Electronics;
    public Texture2D Fabuland;
    public Texture2D Garage;
    public Texture2D Homemaker;
    public Texture2D Magnet;
    public Texture2D Monorail;
    public Texture2D Scala;
    /// <summary>
    /// A field added to this list starts out null in every existing asset of this type until a
    /// texture is assigned to it.
    /// </summary>
    public Texture2D TrackSystem;
}

}
