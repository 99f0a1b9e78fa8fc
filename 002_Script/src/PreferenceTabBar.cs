/*
 * Switches the preferences window between General, Appearance and Input panels. Start looks up the
 * three child buttons by name, hooks each click to a handler, then selects General. Each handler
 * activates its own content object and deactivates the others that are assigned. It also gives the
 * chosen button its pressed color and the rest their disabled color.
 */
using UnityEngine;

public class PreferenceTabBar : MonoBehaviour {
	
	public GameObject GeneralContent;
	public GameObject AppearanceContent;
	public GameObject InputContent;
	public GameObject ExportContent;
	private SBButton generalBtn;
	private SBButton appearanceBtn;
	private SBButton inputBtn;
	private SBButton exportBtn;
    
	void OnClickGeneral()
	{
		if(AppearanceContent != null)
		{
			AppearanceContent.SetActive(false);
		}
		if(InputContent != null)
		{
			InputContent.SetActive(false);
		}
		if(GeneralContent != null)
		{
			GeneralContent.SetActive(true);
		}

		generalBtn.defaultColor = generalBtn.pressed;
		appearanceBtn.defaultColor = appearanceBtn.disabledColor;
		inputBtn.defaultColor = inputBtn.disabledColor;
	}
    
	void OnClickAppearance()
	{
		if(InputContent != null)
		{
			InputContent.SetActive(false);
		}
		if(GeneralContent != null)
		{
			GeneralContent.SetActive(false);
		}
		if(AppearanceContent != null)
		{
			AppearanceContent.SetActive(true);
		}
        
		inputBtn.defaultColor = inputBtn.disabledColor;
		generalBtn.defaultColor = generalBtn.disabledColor;
		appearanceBtn.defaultColor = appearanceBtn.pressed;
	}

	void OnClickInput()
	{
		if(InputContent != null)
		{
			InputContent.SetActive(true);
		}
		if(GeneralContent != null)
		{
			GeneralContent.SetActive(false);
		}
		if(AppearanceContent != null)
		{
			AppearanceContent.SetActive(false);
		}
		if(ExportContent != null)
		{
			ExportContent.SetActive(false);
		}
       
		inputBtn.defaultColor = inputBtn.pressed;
		generalBtn.defaultColor = generalBtn.disabledColor;
		appearanceBtn.defaultColor = appearanceBtn.disabledColor;
		if(exportBtn != null)
		{
			exportBtn.defaultColor = appearanceBtn.disabledColor;
		}
	}

	// Use this for initialization
	void Start () {
		// The children must be named exactly "General", "Appearance" and "Input". Find returns
		// null for a missing one and GetComponent then throws, and the click handlers use these
		// fields without null checks.
		generalBtn = transform.Find("General").GetComponent<SBButton>();
		appearanceBtn = transform.Find("Appearance").GetComponent<SBButton>();
		inputBtn = transform.Find("Input").GetComponent<SBButton>();
        
		EventDelegate.Add(generalBtn.onClick, new EventDelegate.Callback(OnClickGeneral));
		EventDelegate.Add(appearanceBtn.onClick, new EventDelegate.Callback(OnClickAppearance));
		EventDelegate.Add(inputBtn.onClick, new EventDelegate.Callback(OnClickInput));
		
		// Runs after the buttons are found, so the window opens on General content with its button
		// highlighted.
		OnClickGeneral();
	}
}
