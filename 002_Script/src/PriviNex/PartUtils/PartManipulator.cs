using System.Collections.Generic;

namespace PriviNex.PartUtils
{
    /// <summary>
    /// One colour issue: parts of one model in one colour that is not available for the part, with
    /// the colour suggested instead. Grouped issues share one manipulator.
    /// </summary>
    public class PartManipulator
    {
        public readonly List<LDrawPart> _partList = new List<LDrawPart>();

        public PartManipulator(LDrawPart part, int suggestedColor)
        {
            SrcColor = part.ColorCode;
            SuggestedColor = suggestedColor;
            _partList.Add(part);
        }

        public LDrawPart FirstPart => _partList.Count > 0 ? _partList[0] : null;

        public int SrcColor { get; }

        public int SuggestedColor { get; }

        public int Count => _partList.Count;

        public void Add(LDrawPart part)
        {
            if (!_partList.Contains(part))
            {
                _partList.Add(part);
            }
        }

        public void Remove(LDrawPart part)
        {
            _partList.Remove(part);
        }

        /// <summary>
        /// Takes over the other manipulator's parts.
        /// </summary>
        public void Merge(PartManipulator other)
        {
            foreach (LDrawPart part in other._partList)
            {
                Add(part);
            }
        }
    }
}
