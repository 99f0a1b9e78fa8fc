using System;
using UnityEngine;

/// <summary>
/// The page being designed; it tells which kind of page component is selected. Current is set
/// while it is open.
/// </summary>
public class Ins_PageDesign_PageView : MonoBehaviour
{
    public enum SelectingComponentT
    {
        None,
        Image,
        Text,
        Arrow,
        SizeGuide,
        ColorGuide,
        BOM
    }

    public static Ins_PageDesign_PageView Current { get; private set; }

    /// <summary>
    /// Raised when the kind of the selected component changes.
    /// </summary>
    public static event Action OnSelectingComponentChanged;

    private SelectingComponentT _selectingComponentType = SelectingComponentT.None;

    public SelectingComponentT SelectingComponentType
    {
        get
        {
            return _selectingComponentType;
        }
        set
        {
            if (_selectingComponentType == value)
            {
                return;
            }
            _selectingComponentType = value;
            OnSelectingComponentChanged?.Invoke();
        }
    }

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
