/*
 * Maps parts to their cheapest color code, and recolors parts given as a list or as such a map.
 */
using System.Collections.Generic;

namespace Script.Services
{
    public interface ICheapestColorBrickService
    {
        void ChangeBricksToCheapestColor(List<LDrawPart> parts);
        void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic);
        Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts);
    }
}
