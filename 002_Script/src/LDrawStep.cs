using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Script.LDrawFiles;

/// <summary>
/// One building step of a model: the primitives placed in it, up to a "0 STEP" line.
/// </summary>
public class LDrawStep
{
    public bool useLOD1;

    private readonly List<LDrawPrimitive> subPrimitives = new List<LDrawPrimitive>();

    public LDrawStep()
    {
    }

    /// <summary>
    /// Copies the primitives; parts keep or duplicate their sub-models as LDrawPart's copy does.
    /// </summary>
    public LDrawStep(LDrawStep original, bool makeANewModel, bool registerToLoadedFile)
    {
        useLOD1 = original.useLOD1;
        IsCertified = original.IsCertified;
        foreach (LDrawPrimitive primitive in original.SubPrimitives)
        {
            if (primitive is LDrawPart)
            {
                addSubPrimitive(new LDrawPart(primitive as LDrawPart, makeANewModel, null, registerToLoadedFile), false);
            }
            else if (primitive is LDrawLine)
            {
                addSubPrimitive(new LDrawLine(primitive as LDrawLine), false);
            }
            else if (primitive is LDrawTriangle)
            {
                addSubPrimitive(new LDrawTriangle(primitive as LDrawTriangle), false);
            }
            else if (primitive is LDrawQuad)
            {
                addSubPrimitive(new LDrawQuad(primitive as LDrawQuad), false);
            }
            else if (primitive is LDrawComment)
            {
                addSubPrimitive(new LDrawComment(primitive as LDrawComment), false);
            }
        }
    }

    public List<LDrawPrimitive> SubPrimitives => subPrimitives;

    /// <summary>
    /// The parts among the primitives, in order.
    /// </summary>
    public IEnumerable<LDrawPart> SubParts => subPrimitives.OfType<LDrawPart>();

    public LDrawModel ParentModel { get; set; }

    /// <summary>
    /// The camera the step's instruction picture starts from, when the step sets one.
    /// </summary>
    public CameraControlInfo CameraControlInfo { get; set; }

    public int Index { get; set; }

    public bool IsCertified { get; private set; }

    public IUIDGenerator UIDGeneratorInstance { get; set; }

    /// <summary>
    /// The lines of one step: from the start of the range up to and including the next "0 STEP"
    /// line, or to the end of the range. Null when the range holds only blank lines.
    /// </summary>
    public static Range getRangeOfStep(string[] lines, Range range)
    {
        int firstLine = range.StartIndex;
        while (firstLine <= range.EndIndex && lines[firstLine].Trim().Length == 0)
        {
            firstLine++;
        }
        if (firstLine > range.EndIndex)
        {
            return null;
        }
        for (int i = range.StartIndex; i <= range.EndIndex; i++)
        {
            if (IsStepLine(lines[i]))
            {
                return new Range(range.StartIndex, i - range.StartIndex + 1);
            }
        }
        return new Range(range.StartIndex, range.Length);
    }

    /// <summary>
    /// Reads line types 0 (comments; BFC INVERTNEXT flips the next part, BFC CERTIFY marks the step
    /// certified), 1 and 10 (parts), 2, 3 and 4. Optional lines (5), empty lines and the closing STEP are skipped.
    /// </summary>
    public bool initWithLines(string[] lines, Range range, bool withCache)
    {
        bool invertNext = false;
        for (int i = range.StartIndex; i <= range.EndIndex; i++)
        {
            // Fields are separated by single spaces for the primitives' parsers.
            string line = string.Join(" ", lines[i].Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            if (line.Length == 0 || IsStepLine(line))
            {
                continue;
            }
            string[] tokens = line.Split(' ', 3);
            LDrawPrimitive primitive = null;
            switch (tokens[0])
            {
                case "0":
                    if (tokens.Length > 1 && tokens[1] == "BFC")
                    {
                        string command = tokens.Length > 2 ? tokens[2] : string.Empty;
                        if (command.StartsWith("INVERTNEXT"))
                        {
                            invertNext = true;
                            continue;
                        }
                        if (command.StartsWith("CERTIFY"))
                        {
                            IsCertified = true;
                        }
                    }
                    primitive = new LDrawComment();
                    break;
                case "1":
                case "10":
                    LDrawPart part = new LDrawPart();
                    part.useLOD1 = useLOD1;
                    part.initWithLine(line, withCache);
                    if (invertNext)
                    {
                        part.invert();
                        invertNext = false;
                    }
                    addSubPrimitive(part, false);
                    continue;
                case "2":
                    primitive = new LDrawLine();
                    break;
                case "3":
                    primitive = new LDrawTriangle();
                    break;
                case "4":
                    primitive = new LDrawQuad();
                    break;
                default:
                    continue;
            }
            if (primitive.initWithLine(line))
            {
                addSubPrimitive(primitive, false);
            }
        }
        return true;
    }

    public void addSubPrimitive(LDrawPrimitive primitive, bool notifyModified = false)
    {
        primitive.ParentStep = this;
        subPrimitives.Add(primitive);
        if (notifyModified && ParentModel != null)
        {
            ParentModel.notifyModified();
        }
    }

    /// <summary>
    /// Writes each primitive on its own CRLF line, then "0 STEP" when asked.
    /// </summary>
    public void writeWithStepCommand(bool withStepCommand, bool withBLId, StringBuilder stringBuilder, bool oldVersion, Dictionary<string, string> nameConversionDic)
    {
        foreach (LDrawPrimitive primitive in subPrimitives)
        {
            primitive.writeToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
            stringBuilder.Append("\r\n");
        }
        if (withStepCommand)
        {
            stringBuilder.Append("0 STEP\r\n");
        }
    }

    private static bool IsStepLine(string line)
    {
        string[] tokens = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        return tokens.Length == 2 && tokens[0] == "0" && tokens[1] == "STEP";
    }
}
