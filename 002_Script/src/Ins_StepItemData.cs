/*
 * Holds what the instruction stores for one build step: a GUID, the index of the serialized step
 * it shows, an optional camera of its own, its callouts and its buffer exchanges. Until
 * SerializedStep is linked, the index comes from m_serializedStepIndex; once it is linked, that
 * step's own Index wins and is what WriteToXml saves. Callout steps are nested Ins_StepItemData
 * objects. InitWithXml builds them recursively and WriteToXml writes them back recursively inside
 * "Callout" elements, so the XML tree mirrors the callout tree. Camera floats use the invariant
 * culture in both directions, so files read the same on any locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Script.InstructionMaker.DataV2;

/// <summary>
/// The instruction's data for one serialized step: its number, its camera and the callouts
/// (sub-model steps shown beside it). Read from XML it knows only its step's index until the step
/// list is rebuilt.
/// </summary>
public class Ins_StepItemData : GUIDBasedItemDataBase
{
    /// <summary>
    /// -1 when no index has been read; InitWithXml overwrites it only when the attribute parses.
    /// </summary>
    private int m_serializedStepIndex = -1;
    /// <summary>
    /// Kept in creation order, which WriteToXml preserves.
    /// </summary>
    private readonly List<Ins_CallOutItemData> m_callouts = new List<Ins_CallOutItemData>();

    /// <summary>
    /// GetBufferExchange matches entries to parts here, and each entry caches its part until
    /// ClearCachedBufferExchangeData drops it.
    /// </summary>
    public List<Ins_BufferExchangeData> m_BufferExchanges = new List<Ins_BufferExchangeData>();

    public event Action OnStepDataChanged;

    public Ins_StepItemData()
    {
    }

    public Ins_StepItemData(Ins_InsData insData)
    {
        ParentInsData = insData;
    }

    public Ins_InsData ParentInsData { get; set; }

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    public Ins_SerializedLDrawStep SerializedStep { get; set; }

    /// <summary>
    /// The index of the linked step, else the index read from XML (-1: none).
    /// </summary>
    public int SerializedStepIndex
    {
        // E.g. after reading index 5, linking a step whose Index is 7 makes this read 7. The
        // setter writes only the fallback, so it has no visible effect while a step is linked.
        get => SerializedStep != null ? SerializedStep.Index : m_serializedStepIndex;
        set => m_serializedStepIndex = value;
    }

    public int StepNumber { get; set; }

    public bool IsStepInCallOut { get; set; }

    public CameraControlInfo CameraControlInfo { get; set; }

    /// <summary>
    /// The camera carried over from the steps before, while this step sets none of its own.
    /// </summary>
    public CameraControlInfo DefaultCameraControlInfo { get; set; }

    /// <summary>
    /// True when no camera of its own is set, either because none was read from XML or because it
    /// was set back to null.
    /// </summary>
    public bool IsUseDefaultCameraControlInfo()
    {
        return CameraControlInfo == null;
    }

    public void NotifyStepDataChanged()
    {
        OnStepDataChanged?.Invoke();
    }

    public bool HasCalloutSteps()
    {
        return m_callouts.Count > 0;
    }

    public List<Ins_CallOutItemData> GetCallouts()
    {
        return m_callouts;
    }

    /// <summary>
    /// Makes a callout of the steps beside this step; they leave the pages.
    /// </summary>
    public Ins_CallOutItemData AddCalloutSteps(List<Ins_StepItemData> steps, int multiplier)
    {
        // Appends a new callout owned by this step and returns it, so the caller can keep it for
        // RemoveCallout.
        var callout = new Ins_CallOutItemData(this, steps, multiplier);
        m_callouts.Add(callout);
        return callout;
    }

    public void RemoveCallout(Ins_CallOutItemData callout)
    {
        m_callouts.Remove(callout);
    }

    public void ClearCallout()
    {
        m_callouts.Clear();
    }

    /// <summary>
    /// Drops the part references cached by GetBufferExchange, so the next lookup matches by key
    /// again.
    /// </summary>
    public void ClearCachedBufferExchangeData()
    {
        foreach (var exchange in m_BufferExchanges)
        {
            exchange.CachedTargetPart = null;
        }
    }

    /// <summary>
    /// The buffer exchange for that part, which it then caches; null when the step has none.
    /// </summary>
    public Ins_BufferExchangeData GetBufferExchange(LDrawPart part)
    {
        // Matches an entry by its cached part reference or else by the part's generated key, and
        // returns the first hit in list order. It caches the part on that entry so later lookups
        // can match by reference.
        string key = part.generateKey();
        foreach (var exchange in m_BufferExchanges)
        {
            if (exchange.CachedTargetPart == part || exchange.TargetPartKey == key)
            {
                exchange.CachedTargetPart = part;
                return exchange;
            }
        }
        return null;
    }

    public void InitWithXml(XmlElement element)
    {
        if (Ins_InsData.TryParseGuidFromXMLNode(element, out Guid guid))
        {
            GUID = guid;
        }
        // Keeps the previous value when the attribute is missing or is not an integer.
        if (int.TryParse(element.GetAttribute("SerializedStepIndex"), out int index))
        {
            m_serializedStepIndex = index;
        }
        XmlElement cameraElement = element.SelectSingleNode("Camera") as XmlElement;
        if (cameraElement != null)
        {
            // Any missing or unparsable camera attribute reads as 0 through ReadFloat. Without a
            // Camera element, CameraControlInfo keeps its previous value.
            CameraControlInfo = new CameraControlInfo
            {
                rotationForModel_x = ReadFloat(cameraElement, "RotationX"),
                rotationForModel_y = ReadFloat(cameraElement, "RotationY"),
                rotationForModel_z = ReadFloat(cameraElement, "RotationZ"),
                targetPos = new UnityEngine.Vector3(ReadFloat(cameraElement, "TargetX"), ReadFloat(cameraElement, "TargetY"), ReadFloat(cameraElement, "TargetZ")),
                zoomDistance = ReadFloat(cameraElement, "Zoom"),
                orthographicScale = ReadFloat(cameraElement, "OrthographicScale"),
            };
        }
        // Callout steps are parsed recursively and share this step's ParentInsData. They get
        // IsStepInCallOut here on read, since that flag is never written to XML.
        foreach (XmlNode calloutNode in element.SelectNodes("Callout"))
        {
            var calloutElement = (XmlElement)calloutNode;
            var steps = new List<Ins_StepItemData>();
            foreach (XmlNode stepNode in calloutElement.SelectNodes("Step"))
            {
                var step = new Ins_StepItemData(ParentInsData);
                step.InitWithXml((XmlElement)stepNode);
                step.IsStepInCallOut = true;
                steps.Add(step);
            }
            // A missing or bad Multiplier parses as 0 and is passed on unchanged.
            int.TryParse(calloutElement.GetAttribute("Multiplier"), out int multiplier);
            AddCalloutSteps(steps, multiplier);
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement element = xmlDoc.CreateElement("Step");
        element.SetAttribute("GUID", GUID.ToString());
        // Written even when it is -1, so a step with no index round-trips as -1.
        element.SetAttribute("SerializedStepIndex", SerializedStepIndex.ToString());
        if (CameraControlInfo != null)
        {
            XmlElement cameraElement = xmlDoc.CreateElement("Camera");
            WriteFloat(cameraElement, "RotationX", CameraControlInfo.rotationForModel_x);
            WriteFloat(cameraElement, "RotationY", CameraControlInfo.rotationForModel_y);
            WriteFloat(cameraElement, "RotationZ", CameraControlInfo.rotationForModel_z);
            WriteFloat(cameraElement, "TargetX", CameraControlInfo.targetPos.x);
            WriteFloat(cameraElement, "TargetY", CameraControlInfo.targetPos.y);
            WriteFloat(cameraElement, "TargetZ", CameraControlInfo.targetPos.z);
            WriteFloat(cameraElement, "Zoom", CameraControlInfo.zoomDistance);
            WriteFloat(cameraElement, "OrthographicScale", CameraControlInfo.orthographicScale);
            element.AppendChild(cameraElement);
        }
        foreach (var callout in m_callouts)
        {
            XmlElement calloutElement = xmlDoc.CreateElement("Callout");
            calloutElement.SetAttribute("Multiplier", callout.MultiplierValue.ToString());
            foreach (var step in callout.GetCalloutSteps())
            {
                step.WriteToXml(xmlDoc, calloutElement);
            }
            element.AppendChild(calloutElement);
        }
        parentNode.AppendChild(element);
    }

    /// <summary>
    /// Returns 0 when the attribute is missing or is not a float.
    /// </summary>
    private static float ReadFloat(XmlElement element, string name)
    {
        float.TryParse(element.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
        return value;
    }

    private static void WriteFloat(XmlElement element, string name, float value)
    {
        element.SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
    }
}
