/*
 * Forwards clicks on its button to the static onClick event, so other code can react without
 * holding a reference to this component.
 */
using UnityEngine;

public class HomeScreen_RefreshModelList : MonoBehaviour {
    public delegate void VoidDelegate();
    public static VoidDelegate onClick;
    public SBButton m_Button;

    void Start() {
        EventDelegate.Add( m_Button.onClick, () => {
            if( onClick != null ) {
                onClick.Invoke();
            }
        } );
    }
}
