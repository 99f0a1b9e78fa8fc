using System.Collections.Generic;

namespace Script.Services.Mapping
{
    /// <summary>
    /// Finds parts of a model saved under an LDraw number that has since changed, and renames them.
    /// </summary>
    public interface IOutdatedLDrawPartsUpdateService
    {
        bool ContainsOutdatedParts(LDrawFile lDrawFile, out Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic);

        void ReplaceOutdatedParts(LDrawFile lDrawFile, Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic);
    }
}
