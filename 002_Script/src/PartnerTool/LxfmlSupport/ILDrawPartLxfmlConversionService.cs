/*
 * Declares conversions of single parts in both directions between LDrawPart and the LXFML brick
 * and part models. The LDraw-to-LXFML methods take an optional world offset whose C# default, when
 * omitted, is the all-zero Matrix4x4 rather than the identity.
 */
using PartnerTools.LxfmlReader.Runtime.DataModels;
using UnityEngine;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Converts single parts between LDraw and LXFML.
    /// </summary>
    public interface ILDrawPartLxfmlConversionService
    {
        LDrawPart LxfmlBrickToLDraw(LxfmlBrick lxfmlBrick);
        LDrawPart LxfmlPartToLDraw(LxfmlPart lxfmlPart);
        LxfmlBrick LDrawPartToLxfmlBrick(LDrawPart lDrawPart, Matrix4x4 worldOffset = default);
        LxfmlPart LDrawPartToLxfmlPart(LDrawPart lDrawPart, Matrix4x4 worldOffset = default);
    }
}
