using Studio.DataModel.Info;
using UnityEngine;

namespace Studio.Application.Services
{
    /// <summary>
    /// The colour table, keyed by LDraw colour code. Instance is the library the program loaded.
    /// </summary>
    public interface IColorLibrary
    {
        static IColorLibrary Instance { get; set; }

        StudioColor GetStudioColorForLDrawCode(int ldrawColorCode);

        Color GetColorForLDrawCode(int ldrawColorCode);

        int GetBLColorIdFromLDrawId(int ldrawColorCode);

        /// <summary>
        /// The LDraw code of an LDD material id, or -1 when none maps.
        /// </summary>
        int GetLDrawColorCodeFromLDDId(int lddColorId);

        /// <summary>
        /// The colours of each family; StudioColorFamily.AllColors holds them all.
        /// </summary>
        System.Collections.Generic.Dictionary<StudioColorFamily, System.Collections.Generic.List<StudioColor>> ColorFamilyDic { get; }

        /// <summary>
        /// The LDraw code of the loaded colour nearest to the given one.
        /// </summary>
        int GetLDrawCodeForColor(Color color);

        /// <summary>
        /// The LDraw code of a BrickLink colour id, or -1 when none maps.
        /// </summary>
        int GetLDrawColorCodeFromBLId(int blColorId);

        /// <summary>
        /// The candidate LDraw code whose colour is nearest to color by CIE Lab distance (CIE76);
        /// with compareAlpha the alpha difference counts too. -1 when there is no candidate.
        /// </summary>
        int GetSimilarColorCodeForColor_CIE(Color color, bool compareAlpha, System.Collections.Generic.List<int> candidateColorCodes);

        /// <summary>
        /// A colour of the program's own drawing: the one last set by SetAppColorOverride, else its default.
        /// </summary>
        Color GetAppColor(AppColor appColor);

        void SetAppColorOverride(AppColor appColor, Color color);
    }
}
