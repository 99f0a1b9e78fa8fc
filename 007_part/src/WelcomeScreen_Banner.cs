/*
 * Shows one rotating banner from the manager's filtered list. Start hides the component when the
 * list is empty; otherwise it sets up tab navigation when there are several banners, picks the
 * first banner by a weighted random draw over at most five entries, and shows it. setBannerByIndex
 * is where the image is loaded and cached on the banner info, the labels are filled and the timer
 * is reset. Update moves to the next banner every five seconds unless the pointer is over the
 * banner, and a tab click jumps straight to that banner.
 */
using UnityEngine;

using System.IO;
using PriviNex;

public class WelcomeScreen_Banner : MonoBehaviour
{
    /// <summary>
    /// Configured only when there are two or more banners.
    /// </summary>
    public SBTabControl m_tabControl;

    /// <summary>
    /// Navigation containers whose child buttons are named "1" to "5" in the odd layout and "1" to
    /// "4" in the even one.
    /// </summary>
    public GameObject navigationContainer_Odd;
    public GameObject navigationContainer_Even;
    public SBButton m_Button_Banner;
    public UITexture m_bannerTexture;

    public UILabel m_Label_ButtonText;
    public UILabel m_Label_Label;

    /// <summary>
    /// The banner now shown; null until setBannerByIndex first runs.
    /// </summary>
    BannerInfo CurrentBannerInfo { get; set; }


    void Start()
    {
        initComponents();
        initEventListener();
    }
    private void initComponents() {

        BannerInfoManager.Instance.UpdateFilterBannerList();
        var bannerList = BannerInfoManager.Instance.FilteredBannerInfoList;
        if (bannerList == null || bannerList.Count == 0)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // An odd count or more than five uses the five-button container, and an even count up to
        // four uses the four-button one. Three banners use buttons 2 to 4 and hide 1 and 5; two
        // use buttons 2 and 3 and hide 1 and 4. Six or more use all five, so at most five banners
        // get tabs.
        if (bannerList.Count > 1)
        {
            m_tabControl.m_tabButtonList = new System.Collections.Generic.List<SBButton>();
            if ( bannerList.Count % 2 == 1 || bannerList.Count > 5 ) // odd, or above five
	        {
                
                navigationContainer_Odd.SetActive(true);
			    if (bannerList.Count == 3)
	            {
                    navigationContainer_Odd.transform.Find("1").gameObject.SetActive(false);
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("2").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("3").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("4").GetComponent<SBButton>());
                    navigationContainer_Odd.transform.Find("5").gameObject.SetActive(false);
                }
                else
			    {
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("1").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("2").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("3").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("4").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Odd.transform.Find("5").GetComponent<SBButton>());
                }
	        }
            else // even
		    {
                navigationContainer_Even.SetActive(true);
			    if (bannerList.Count == 2)
	            {
                    navigationContainer_Even.transform.Find("1").gameObject.SetActive(false);
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Even.transform.Find("2").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Even.transform.Find("3").GetComponent<SBButton>());
                    navigationContainer_Even.transform.Find("4").gameObject.SetActive(false);
                }
                else
			    {
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Even.transform.Find("1").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Even.transform.Find("2").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Even.transform.Find("3").GetComponent<SBButton>());
                    m_tabControl.m_tabButtonList.Add(navigationContainer_Even.transform.Find("4").GetComponent<SBButton>());
                }
		    }
            
            m_tabControl.ConfigTabControl();
        }
        
        // Hovering over the banner pauses rotation; leaving resumes it.
        m_Button_Banner.GetComponent<UIEventListener>().onHover += (GameObject go, bool isOver) =>
        {
            isPauseTimer = isOver;
        };


        // Weights are the value fields of the first five banners. Example: values 3, 1, 0 give
        // weightSum 4; Random.Range draws 0 to 3, so 0 to 2 pick index 0, 3 picks index 1, and the
        // zero-weight banner is never picked. If all weights are zero, nothing matches and index
        // stays 0.
        int weightSum = 0;
        for ( int i = 0; i < bannerList.Count && i < 5; i++ )
        {
            weightSum += bannerList[i].value;
        }

        int weightRandom = Random.Range(0, weightSum);
        int tempWeightSum = 0;
        int index = 0;

        for (int i = 0; i < bannerList.Count && i < 5; i++)
        {
            tempWeightSum += bannerList[i].value;
            if (weightRandom < tempWeightSum)
            {
                index = i;
                break;
            }
            
        }
        setBannerByIndex( index );

    }

    void setBannerByIndex( int index )
    {
        // Clamped to 4, the last index that has a tab.
        if (index > 4)
        {
            index = 4;
        }
        var bannerList = BannerInfoManager.Instance.FilteredBannerInfoList;
        if (bannerList.Count > 1)
        {
            m_tabControl.SetActiveTab(index, false);
        }
        else if (bannerList.Count == 0)
	    {
            this.gameObject.SetActive( false );
	    }

        CurrentBannerInfo = bannerList[index];

        // The file is read once into CachedImageBytes and decoded once into CachedTexture2D, both
        // kept on the banner info, so returning to a banner reuses them.
        if (CurrentBannerInfo.CachedTexture2D == null)
        {
            if (CurrentBannerInfo.CachedImageBytes == null)
            {
                CurrentBannerInfo.CachedImageBytes = File.ReadAllBytes(CurrentBannerInfo.imagePath);
            }
            Texture2D texture = new Texture2D(m_bannerTexture.width, m_bannerTexture.height);
            texture.LoadImage(CurrentBannerInfo.CachedImageBytes);
            CurrentBannerInfo.CachedTexture2D = texture;
        }
        m_bannerTexture.mainTexture = CurrentBannerInfo.CachedTexture2D;
        m_Label_ButtonText.text = CurrentBannerInfo.buttonText;

        // Empty button text falls back to "View".
        if (string.IsNullOrEmpty(m_Label_ButtonText.text))
        {
            m_Label_ButtonText.text = "View";
        }

        m_Label_Label.text = CurrentBannerInfo.label;

        // Update measures the five-second interval from here, so a tab click also restarts it.
        lastSetTime = Time.time;
    }
    
    void initEventListener()
    {
        EventDelegate.Add(m_Button_Banner.onClick, OnClickBanner);
        // Tab activation routes back into setBannerByIndex with the tab's index.
        m_tabControl.onActived += (int index) => {
            setBannerByIndex(index);
        };
    }

    /// <summary>
    /// With no banner shown, a click opens the contest page. A "once" banner has its weight set to
    /// 0 and saved through the manager before its link opens, so the weighted draw skips it while
    /// that stored value holds. An "nps" banner opens the survey URL from the API client and
    /// records the survey time.
    /// </summary>
    private void OnClickBanner()
    {
        if (CurrentBannerInfo == null)
        {
            ToolBar_Contest.OpenContestPage();
            return;
        }
        switch (CurrentBannerInfo.displayingMode)
        {
            case "once":
                CurrentBannerInfo.value = 0;
                BannerInfoManager.Instance.WriteToCachedFile();
                Application.OpenURL(CurrentBannerInfo.linkURL);
                break;
            case "nps":
                Application.OpenURL(PriviNexAPIClient.Instance.GetNPSSurveyURL());
                Preferences.Instance.NPSConfig.UpdateSurveyingDateTime();
                break;
            default:
                Application.OpenURL(CurrentBannerInfo.linkURL);
                break;
        }
        
    }

    private bool isPauseTimer = false;
    private float lastSetTime;
    void Update()
    {
        if (isPauseTimer)
        {
            return;
        }
        // Example: with three banners and index 2 current, index becomes 3 and wraps to 0; with
        // eight banners the modulus is 5, so only the first five rotate.
        if (lastSetTime + 5f < Time.time)
        {
            // Falls back to the first banner when none has been set yet.
            if (CurrentBannerInfo == null)
            {
                setBannerByIndex(0);
                return;
            }
            var bannerList = BannerInfoManager.Instance.FilteredBannerInfoList;
            int index = bannerList.IndexOf(CurrentBannerInfo);
            index++;
            index %= Mathf.Min(5, bannerList.Count);
            setBannerByIndex(index);
        }
    }
}
