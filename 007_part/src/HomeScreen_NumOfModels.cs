/*
 * Shows the count sent by HomeScreen_ScrollView's static event as text such as 12 creations, and
 * unsubscribes on destroy so the static event keeps no destroyed label.
 */
using UnityEngine;

public class HomeScreen_NumOfModels : MonoBehaviour {
    public UILabel m_Label;

    private void HandleNumOfModelChanged( int numOfModel ) {
        m_Label.text = string.Format( "{0} creations", numOfModel );
    }

    void Start() {
        HomeScreen_ScrollView.onNumOfModelChanged += HandleNumOfModelChanged;
    }

    void OnDestroy() {
        HomeScreen_ScrollView.onNumOfModelChanged -= HandleNumOfModelChanged;
    }
}
