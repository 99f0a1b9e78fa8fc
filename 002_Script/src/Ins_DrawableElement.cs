using UnityEngine;

/// <summary>
/// The scene object of a part in the instruction maker; its edge materials follow the outline
/// preference as the build-mode ones do.
/// </summary>
public class Ins_DrawableElement : MonoBehaviour
{
    public static bool IsForInsMode;

    public static Material TransparentEdgeMaterial = new Material();
    public static Material EdgeMaterial = new Material();
    public static Material EdgeMaterialForBlack = new Material();
}
