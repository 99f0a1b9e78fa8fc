using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene object of one part: its renderers and collider, and, for a part that shows a
/// sub-model, one child element for each part of that sub-model, so the sub-model can be edited in
/// place. Disabled elements (outside the sub-model being edited) take no pointer hits.
/// </summary>
public class DrawableElement : MonoBehaviour
{
    public enum DrawableElementStateT
    {
        Enable,
        Disable
    }

    public static Material TransparentEdgeMaterial = new Material();
    public static Material EdgeMaterial = new Material();
    public static Material EdgeMaterialForBlack = new Material();

    private static readonly HashSet<DrawableElement> s_elements = new HashSet<DrawableElement>();

    public MeshCollider meshCollider;
    public MeshRenderer FaceMeshRenderer;
    public MeshRenderer FaceLowMeshRenderer;
    public List<Renderer> ChildRenderers = new List<Renderer>();
    public Dictionary<LDrawPart, DrawableElement> subPartToDEMap = new Dictionary<LDrawPart, DrawableElement>();

    private bool _useCollision = true;

    public LDrawPart LDrawPart { get; private set; }

    public DrawableElementStateT EnableState { get; private set; } = DrawableElementStateT.Enable;

    private void Awake()
    {
        s_elements.Add(this);
    }

    private void OnDestroy()
    {
        s_elements.Remove(this);
        if (LDrawPart != null)
        {
            LDrawPart.onTransformChanged -= OnUpdatePartTransform;
        }
    }

    /// <summary>
    /// Shows the part in the colour given (16 takes the colour of the part above).
    /// </summary>
    public void draw(LDrawPart part, int colorCode)
    {
        LDrawPart = part;
        // The object follows the part when it is moved.
        part.onTransformChanged += OnUpdatePartTransform;
        FaceMeshRenderer ??= gameObject.AddComponent<MeshRenderer>();
        FaceMeshRenderer.material = new Material();
        meshCollider ??= gameObject.AddComponent<MeshCollider>();

        if (part.Model == null || !part.Model.IsRenderedAsSubModel)
            return;

        foreach (var subPart in part.Model.SubLDrawPartsList)
        {
            var child = new GameObject(subPart.PartName + "_" + subPart.ColorCode);
            child.transform.SetParent(transform, false);
            var element = child.AddComponent<DrawableElement>();
            element.draw(subPart, subPart.ColorCode == 16 ? colorCode : subPart.ColorCode);
            element.OnUpdatePartTransform();
            subPartToDEMap[subPart] = element;
            ChildRenderers.Add(element.FaceMeshRenderer);
        }
    }

    public void OnUpdatePartTransform()
    {
        transform.localScale = LDrawPart.Scale;
        transform.SetLocalPositionAndRotation(LDrawPart.Position, LDrawPart.Rotation);
    }

    /// <summary>
    /// With an editing path (history[0] is this element's part), the element one level down is
    /// enabled and its siblings disabled; at the end of the path, enabledParts (when given) limits
    /// which parts stay enabled.
    /// </summary>
    public void UpdateEnableState(DrawableElementStateT state, List<LDrawPart> history = null, HashSet<LDrawPart> enabledParts = null, int depth = 0)
    {
        SetState(state);
        if (history != null && depth + 1 < history.Count)
        {
            foreach (var pair in subPartToDEMap)
            {
                pair.Value.UpdateEnableState(pair.Key == history[depth + 1] ? state : DrawableElementStateT.Disable, history, enabledParts, depth + 1);
            }
        }
        else if (history != null)
        {
            foreach (var pair in subPartToDEMap)
            {
                pair.Value.SetState(enabledParts == null || enabledParts.Contains(pair.Key) ? state : DrawableElementStateT.Disable);
            }
        }
        else if (enabledParts != null && !enabledParts.Contains(LDrawPart))
        {
            SetState(DrawableElementStateT.Disable);
        }
    }

    private void SetState(DrawableElementStateT state)
    {
        EnableState = state;
        LDrawPart.IsEnabled = state == DrawableElementStateT.Enable;
    }

    /// <summary>
    /// Collision is used by every element below, except those of the parts given.
    /// </summary>
    public void SetUseCollisionRecursively(HashSet<LDrawPart> exceptParts)
    {
        _useCollision = exceptParts == null || !exceptParts.Contains(LDrawPart);
        foreach (var element in subPartToDEMap.Values)
        {
            element.SetUseCollisionRecursively(exceptParts);
        }
    }

    /// <summary>
    /// A collider is on when its element uses collision and is enabled.
    /// </summary>
    public static void UpdateCollisionStateGlobal()
    {
        foreach (var element in s_elements)
        {
            if (element.meshCollider != null)
            {
                element.meshCollider.enabled = element._useCollision && element.EnableState == DrawableElementStateT.Enable;
            }
        }
    }
}
