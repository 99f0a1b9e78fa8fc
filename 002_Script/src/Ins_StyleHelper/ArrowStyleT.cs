namespace Ins_StyleHelper
{
    /// <summary>
    /// The head drawn at an end of an instruction arrow.
    /// </summary>
    public enum ArrowStyleT
    {
        NoHeads,
        TriangleEmpty,
        TriangleFilled,
        RectangleEmpty,
        RectangleFilled,
        CircleEmpty,
        CircleFilled,
        Line,
    }
}
