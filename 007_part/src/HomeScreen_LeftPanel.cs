using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Left panel of the start screen; Start wires each button to its handler and draws the
/// show-at-launch checkbox from the saved preference.
/// </summary>
public class HomeScreen_LeftPanel : MonoBehaviour
{
	public SBButton m_Button_New;
	public SBButton m_Button_Open;
	public SBButton m_Button_Import;
	public SBButton m_Button_Help;
	public SBButton m_Button_UserForum;
	public SBButton m_Button_Tutorial;
	public UISprite m_checkBoxSprite;
	public UIEventListener m_checkBoxEventListener;

	private void OnClickStartNewBuild()
	{
		BLStudio.Instance.newEmptyModel();
		HomeScreen.Current.HandleClose(false);
	}

	/// <summary>
	/// Uses whichever menu handler exists, trying MenuHandler first; if neither is present the
	/// click does nothing.
	/// </summary>
	private void OnClickOpenFile()
	{
		if(MenuHandler.Current != null)
		{
			// The start screen closes only through the callback, so it stays open until the menu
			// action reports back.
			MenuHandler.Current.handleMenuSelection("Open IO File", () =>{
				HomeScreen.Current.HandleClose(false);
			}, true);
		}
		else if(Ins_MenuHandler.Current != null)
		{
			Ins_MenuHandler.Current.handleMenuSelection("Open IO File", () =>{
				HomeScreen.Current.HandleClose(false);
			}, true);
		}
	}

	/// <summary>
	/// Same dispatch as OnClickOpenFile but with the "Open File" selection, which handles files
	/// from other building tools.
	/// </summary>
	private void OnClickImportLDDLDraw()
	{
		if(MenuHandler.Current != null)
		{
			MenuHandler.Current.handleMenuSelection("Open File", () => {HomeScreen.Current.HandleClose(false);}, true);
		}
		else if(Ins_MenuHandler.Current != null)
		{
			Ins_MenuHandler.Current.handleMenuSelection("Open File", () => {HomeScreen.Current.HandleClose(false);}, true);
		}
	}

	private void OnClickTutorial()
	{
		TutorialManager.Instance.StartTutorial();
	}

	//Menu>Help>Studio_Help: opens the local user manual
	private void OnClickStudioHelp()
	{
		//Studio>Help and "Learn More" button on home page need redirect to the user manual page. We can use a webpage
		//with hyperlink to multiple file:// url
		string helpUrl = "file://" + StudioPathInfoManager.ManualDirectory + "introduction.html";
		// On mac platforms spaces in the local address string are escaped
		// before the url is opened with OpenURL
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			// Only spaces are escaped here; other characters in the manual path pass through
			// unchanged.
			helpUrl = helpUrl.Replace(" ", "%20");
		}

		Application.OpenURL(helpUrl);
	}

	private void OnClickUserForum()
	{
		Application.OpenURL("http://forum.brickstudio.example/");
	}

	/// <summary>
	/// Updates the check box show on start.
	/// </summary>
	private void UpdateCheckBoxShowOnStart()
	{
		if(Preferences.Instance.BLStudioConfig.ShowWelcomeScreenOnStart)
		{
			m_checkBoxSprite.spriteName = "checkbox-checked";
		}
		else
		{
			m_checkBoxSprite.spriteName = "checkbox-unchecked";
		}
	}

	#region [Init]
	/// <summary>
	/// Inits the event listener.
	/// </summary>
	private void InitEventListener()
	{
		EventDelegate.Add(m_Button_New.onClick, OnClickStartNewBuild);
		EventDelegate.Add(m_Button_Open.onClick, OnClickOpenFile);
		EventDelegate.Add(m_Button_Import.onClick, OnClickImportLDDLDraw);
		EventDelegate.Add(m_Button_Help.onClick, OnClickStudioHelp);
		EventDelegate.Add(m_Button_UserForum.onClick, OnClickUserForum);
		EventDelegate.Add(m_Button_Tutorial.onClick, OnClickTutorial);

		// Flips the stored preference and then redraws, so the sprite always follows the saved
		// value rather than its own last state.
		m_checkBoxEventListener.onClick += delegate(GameObject obj) 
		{
			bool show = !Preferences.Instance.BLStudioConfig.ShowWelcomeScreenOnStart;
			Preferences.Instance.BLStudioConfig.ShowWelcomeScreenOnStart = show;
			UpdateCheckBoxShowOnStart();
		};

	}

	/// <summary>
	/// Inits the components.
	/// </summary>
	void InitComponents()
	{
		// Runs before the listeners are added, so the checkbox shows the saved value before any
		// click can change it.
		UpdateCheckBoxShowOnStart();
	}
	#endregion

	#region [unity event, callback...]
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		InitComponents();
		InitEventListener();
	}
	#endregion
}
