namespace Studio.DataModel.Info
{
    /// <summary>
    /// One part of the catalogue: its numbers in each catalogue and the part it is a variant of.
    /// </summary>
    public class PartInfo
    {
        public string StudioItemNo;

        /// <summary>
        /// The part this one is a variant of; equal to StudioItemNo for a base part.
        /// </summary>
        public string BaseStudioItemNo;

        public string LDrawItemNo;

        public string BLItemNo;

        public string LDDItemNo;

        public string Description;

        public string BLItemKey;

        public int BLCategoryIndex;

        public bool IsAssembly;

        public FlexiblePartType FlexiblePartType;

        public bool IsFlexible => FlexiblePartType != FlexiblePartType.None;

        /// <summary>
        /// The parts catalogue maps it to an LDraw part, so Studio can place it.
        /// </summary>
        public bool IsOfficialPart => !string.IsNullOrEmpty(LDrawItemNo);

        /// <summary>
        /// Degrees about x, y and z added to the camera angle when the part is rendered alone.
        /// </summary>
        public UnityEngine.Vector3 RenderAngleOffset;
    }
}
