/*
 * Shows the one-at-a-time intro popup that can start a build, open a help page in the browser, or
 * stop the popup from being offered again. Instantiate follows the same prefab, drag-limit and
 * static Current pattern as the upload dialogs. Start binds the buttons, seeds the checkbox from
 * the stored preference and shows the shadow, and OnDestroy removes the filter tag and hides the
 * shadow. Starting a build hands control to MenuHandler before the window destroys itself.
 */
using UnityEngine;

public class ADPWindow : MonoBehaviour
{
    public UIButton m_Button_LearnMore;
    public UIButton m_Button_StartMyBuild;
    public SBButton m_Button_DontShowAgain;
    public SBButton m_Button_Close;

    private static ADPWindow Current;

    public static ADPWindow Instantiate()
    {
        if (Current != null)
        {
            return null;
        }

        GameObject goGO = (GameObject)GameObject.Instantiate(Resources.Load("ADP/ADPWindow"));
        goGO.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        goGO.transform.localScale = Vector3.one;
        goGO.transform.localPosition = Vector3.zero;
        var dragCom = goGO.transform.GetComponent<UIDragObject>();
        dragCom.restrictWithinPanel = true;
        dragCom.contentRect = goGO.GetComponent<UIWidget>();
        dragCom.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        Current = goGO.GetComponent<ADPWindow>();

        return Current;
    }

    void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        // Close is bound to the same handler as Start My Build, so dismissing the window also
        // calls handleADP.
        EventDelegate.Add(m_Button_Close.onClick, HandleStartMyBuild);
        EventDelegate.Add(m_Button_StartMyBuild.onClick, HandleStartMyBuild);
        EventDelegate.Add(m_Button_LearnMore.onClick, HandleLearnMore);
        EventDelegate.Add(m_Button_DontShowAgain.onClick, HandleClickDontShowAgain);
        // The checkbox starts from the saved preference, not from any state held by this window.
        m_Button_DontShowAgain.IsChecked = Preferences.Instance.ContestConfig.DontShowADPDialog;

        PanelForOverlay.ShowShadow();
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    void HandleStartMyBuild()
    {
        MenuHandler.Current.handleADP();
        
        Destroy(gameObject);
    }

    void HandleLearnMore()
    {
        Application.OpenURL("https://studio.example/v2/build/afoldesigner.page");
    }

    void HandleClickDontShowAgain()
    {
        // The preference is flipped first and then copied back to the checkbox, so the stored
        // value decides what is shown. Instantiate never reads this flag.
        Preferences.Instance.ContestConfig.DontShowADPDialog = !Preferences.Instance.ContestConfig.DontShowADPDialog;
        m_Button_DontShowAgain.IsChecked = Preferences.Instance.ContestConfig.DontShowADPDialog;
    }

}
