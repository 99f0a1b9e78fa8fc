using UnityEngine;

/// <summary>
/// Component whose handlers are empty.
/// </summary>
public class BrickInfo_PointingBrickView : MonoBehaviour {
    private void initEventHandler()
    {
        
    }

    private void getComponents()
    {
        
    }

	// Use this for initialization
	void Start () {
        getComponents();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
