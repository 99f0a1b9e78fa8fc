/*
 * Finds LDraw parts whose file name no longer matches the current part mapping, and rewrites them.
 * ContainsOutdatedParts walks every submodel's part list. For each BL item, it maps the file name
 * to a BL item number and then back to that item's first LDraw number. When the round trip yields
 * a different name, it records an old-name-to-new-name entry. ReplaceOutdatedParts then applies
 * such a dictionary to the parts held inside each step.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;

namespace Script.Services.Mapping
{
    public class OutdatedLDrawPartsUpdateService : IOutdatedLDrawPartsUpdateService
    {
        private IPartInfoService _partInfoMapper;

        public OutdatedLDrawPartsUpdateService(IPartInfoService partInfoMapper)
        {
            _partInfoMapper = partInfoMapper;
        }

        public bool ContainsOutdatedParts(LDrawFile lDrawFile,
                                          out Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic)
        {
            outdatedPartNameToUpToDatePartNameDic = new Dictionary<string, string>();
            // With no submodels, the out dictionary is still a new empty one and the result is
            // false.
            if (lDrawFile.SubModels.Count == 0)
            {
                return false;
            }
            
            foreach (var subModel in lDrawFile.SubModels)
            {
                foreach (var subPart in subModel.SubLDrawPartsList)
                {
                    if (subPart.Model != null && subPart.Model.IsBLItem)
                    {
                        // A null here means the file name has no mapping, so the part is skipped
                        // rather than treated as outdated.
                        var blitemno = _partInfoMapper.GetFirstMappingInfoFromLDraw(subPart.Model.OriginalFilenameIfExist)?.BLItemNo;
                        if (blitemno != null)
                        {
                            string upToDateLdrawItemNo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(blitemno).LDrawItemNo;
                            // For example, if file A maps to BL item X and X's first mapping is
                            // LDraw B, the entry A→B is recorded. Repeated parts simply overwrite
                            // the same key.
                            if (upToDateLdrawItemNo != subPart.Model.OriginalFilenameIfExist)
                            {
                                outdatedPartNameToUpToDatePartNameDic[subPart.Model.OriginalFilenameIfExist] = upToDateLdrawItemNo;
                            }
                        }
                    }
                }
            }

            return outdatedPartNameToUpToDatePartNameDic.Count != 0;
        }

        public void ReplaceOutdatedParts(LDrawFile lDrawFile, Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic)
        {
            foreach (var subModel in lDrawFile.SubModels)
            {
                foreach (var step in subModel.Steps)
                {
                    // Only LDrawPart primitives inside steps are rewritten; detection above walked
                    // SubLDrawPartsList instead.
                    foreach (var partPrimitive in step.SubPrimitives.Where(x => x is LDrawPart))
                    {
                        var part = (LDrawPart)partPrimitive;

                        if (part.Model != null && part.Model.IsBLItem && outdatedPartNameToUpToDatePartNameDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var upToDatePartNumber))
                        {
                            // Modified flexible or assembly bricks keep their model and only get
                            // the new original file name.
                            if (part.Model.IsModifiedFlexibleOrAssemblyBrick)
                            {
                                part.Model.OriginalFilename = upToDatePartNumber;
                            }
                            else
                            {
                                // Other parts take the new number as their part name and drop
                                // their model reference.
                                part.PartName = upToDatePartNumber;
                                part.Model = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
