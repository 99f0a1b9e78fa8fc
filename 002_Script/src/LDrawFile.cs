using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// An opened model file: its main model, the sub-models it holds (each "0 FILE" block of an .mpd
/// after the first) and the model being edited.
/// </summary>
public class LDrawFile
{
    private LDrawModel activeModel;

    public LDrawFile()
    {
    }

    /// <summary>
    /// Reads an .ldr or .mpd file; a main model without a "0 FILE" line takes the file's name.
    /// </summary>
    public LDrawFile(string path)
    {
        FilePath = path;
        initWithLines(File.ReadAllText(path).Split('\n'));
        if (MainModel != null && MainModel.FileName == "Untitled Model")
        {
            MainModel.FileName = Path.GetFileName(path);
        }
    }

    public event Action OnPrepareActiveModelChanged;

    public event Action OnActiveModelChanged;

    public string FilePath { get; set; }

    /// <summary>
    /// Raised each time IsModified is set.
    /// </summary>
    public event Action OnModified;

    private bool isModified;

    public bool IsModified
    {
        get => isModified;
        set
        {
            isModified = value;
            OnModified?.Invoke();
        }
    }

    public LDrawModel MainModel { get; private set; }

    /// <summary>
    /// The model's instruction, saved inside the model file.
    /// </summary>
    public Ins_InsData InsData { get; set; }

    /// <summary>
    /// What the file records about the program that saved it.
    /// </summary>
    public StudioFileInfo StudioFileInfo { get; set; } = new StudioFileInfo();

    /// <summary>
    /// The main model first, then the sub-models.
    /// </summary>
    public List<LDrawModel> SubModels { get; } = new List<LDrawModel>();

    /// <summary>
    /// The images placed beside the model as guides.
    /// </summary>
    public List<ReferenceImage> ReferenceImages { get; } = new List<ReferenceImage>();

    /// <summary>
    /// The custom parts saved inside an .io file, with their path types, connectivity and colliders.
    /// </summary>
    public Dictionary<string, LDrawModel> CustomModelDic { get; } = new Dictionary<string, LDrawModel>();

    public Dictionary<string, LDrawPathLibrary.PathType> CustomNameToPathTypeMap { get; } = new Dictionary<string, LDrawPathLibrary.PathType>();

    public Dictionary<string, Studio.Connectivity.ConnectivityFile> CustomConnectivityDic { get; } = new Dictionary<string, Studio.Connectivity.ConnectivityFile>();

    public Dictionary<string, Studio.Connectivity.ColliderFile> CustomColliderDic { get; } = new Dictionary<string, Studio.Connectivity.ColliderFile>();

    /// <summary>
    /// The thumbnail.png of an .io file.
    /// </summary>
    public byte[] ThumbnailBytes { get; set; }

    /// <summary>
    /// The thumbnail.png inside the .io file at path; null for other files and an .io without one.
    /// </summary>
    public static byte[] ThumbnailBytesByPath(string path)
    {
        if (!path.EndsWith(".io", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        using (var zipFile = new Ionic.Zip.ZipFile(path))
        {
            zipFile.Password = "<zip-password>";
            var entry = zipFile["thumbnail.png"];
            if (entry == null)
            {
                return null;
            }

            using (var outputStream = new MemoryStream())
            {
                entry.Extract(outputStream);
                return outputStream.ToArray();
            }
        }
    }

    public LDrawModel ActiveModel
    {
        get
        {
            return activeModel;
        }
        set
        {
            OnPrepareActiveModelChanged?.Invoke();
            activeModel = value;
            OnActiveModelChanged?.Invoke();
        }
    }

    /// <summary>
    /// The first model is the main one, the others are sub-models; all are in SubModels, the main one
    /// first, and all are registered as sub-models. All sub-models are named and
    /// registered in the model library before any model's parts are read, so parts find the
    /// sub-models they use whatever their order in the file.
    /// </summary>
    public void initWithLines(string[] lines)
    {
        List<Range> ranges = new List<Range>();
        int current = 0;
        while (current < lines.Length)
        {
            Range range = LDrawModel.getRangeOfModel(lines, new Range(current, lines.Length - current));
            if (range.Length <= 0)
            {
                break;
            }
            if (!IsBlank(lines, range))
            {
                ranges.Add(range);
            }
            current = range.EndIndex + 1;
        }
        List<LDrawModel> models = new List<LDrawModel>();
        foreach (Range range in ranges)
        {
            LDrawModel model = new LDrawModel();
            model.initHeaderWithLines(lines, range);
            AddSubModel(model, true);
            models.Add(model);
        }
        for (int i = 0; i < models.Count; i++)
        {
            models[i].initWithLines(lines, ranges[i], true);
        }
        if (models.Count > 0)
        {
            MainModel = models[0];
            activeModel = MainModel;
        }
    }

    public void AddSubModel(LDrawModel model, bool replace = false)
    {
        int index = SubModels.FindIndex(m => string.Equals(m.FileName, model.FileName, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            SubModels.Add(model);
        }
        else if (replace)
        {
            SubModels[index] = model;
        }
        ModelLibrary.Instance.AddSubModel(model, replace);
    }

    /// <summary>
    /// The name itself when no model uses it yet, else the name with " (2)", " (3)"... before the
    /// extension.
    /// </summary>
    public string NewSubModelName(string name)
    {
        if (ModelLibrary.Instance.isNewFileName(name))
        {
            return name;
        }
        string extension = Path.GetExtension(name);
        string stem = name.Substring(0, name.Length - extension.Length);
        for (int i = 2; ; i++)
        {
            string candidate = stem + " (" + i + ")" + extension;
            if (ModelLibrary.Instance.isNewFileName(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// The file's text: the main model, then each sub-model, each as a "0 FILE" ... "0 NOFILE"
    /// block. Without oldVersion, parts are written as type 10 lines, which keep their hidden flag.
    /// </summary>
    public string Write(bool oldVersion = true)
    {
        StringBuilder stringBuilder = new StringBuilder();
        MainModel?.writeToBuilder(false, stringBuilder, oldVersion);
        foreach (LDrawModel subModel in SubModels)
        {
            if (subModel != MainModel)
            {
                subModel.writeToBuilder(false, stringBuilder, oldVersion);
            }
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Frees the meshes made for the file's models, as the file closes.
    /// </summary>
    public void DisposeCachedMesh()
    {
        foreach (LDrawModel model in SubModels)
        {
            model.DisposeCachedData();
        }
    }

    /// <summary>
    /// The model as it goes to the web export: the model itself.
    /// </summary>
    public static LDrawModel GetModelForWeb(LDrawModel model)
    {
        return model;
    }

    private static bool IsBlank(string[] lines, Range range)
    {
        for (int i = range.StartIndex; i <= range.EndIndex; i++)
        {
            if (lines[i].Trim().Length > 0)
            {
                return false;
            }
        }
        return true;
    }
}
