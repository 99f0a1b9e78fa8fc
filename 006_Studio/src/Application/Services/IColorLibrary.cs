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
    }
}
