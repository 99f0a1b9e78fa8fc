/*
 * Drives one model tile on the home screen. Assigning ModelInfo redraws the title, like count,
 * indicator sprite and like tab through ApplyInfo. Start wires the view button and each like tab
 * to the click and hover handlers. Hovering shows the description area. Clicking view stores the
 * model's basic and detail data on HomeScreen.Current, raises both view counters locally, requests
 * the detail asynchronously and switches the screen to ModelDetail mode. Clicking a like tab
 * either opens the login dialog or flips the liked state and adjusts the cached like counts before
 * redrawing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HomeScreen_ModelTexture : MonoBehaviour {
    public int Index { get; set; }
    public GameObject m_GameObject_DescArea;
    public GameObject m_GameObject_Liked;
    public UILabel m_UILabel_Title;
    public UILabel m_UILabel_Liked;
    public SBTabControl m_TabControl_Liked;
    public SBButton m_Button_View;
    public UISprite m_Sprite_Indicator;

    private StudioModelInfo m_ModelInfo;
    public StudioModelInfo ModelInfo {
        get {
            return m_ModelInfo;
        }
        set {
            // Returns early when the new value equals the current one, so ApplyInfo runs only on a
            // change.
            if( m_ModelInfo == value ) {
                return;
            }
            m_ModelInfo = value;
            ApplyInfo();
        }
    }

    private void OnClickView() {
        m_GameObject_DescArea.SetActive( false );

        // When detail data is already loaded, the switch happens at once; otherwise a loading
        // indicator is shown and the same steps run a frame later in OnClickView_CO.
        if( ModelInfo.IsReadyModelDetail ) {
            HomeScreen.Current.CurrentModelBasic = ModelInfo.ModelBasic;
            HomeScreen.Current.CurrentModelDetail = ModelInfo.ModelDetail;
            ++ModelInfo.ModelBasic.nViewCnt;
            ++ModelInfo.ModelDetail.nViewCnt;
            PriviNexAPIForGallery.Instance.GetModelDetail_Async( ModelInfo.ModelBasic.idModel );
            HomeScreen.Current.Mode = HomeScreen.ModeT.ModelDetail;
        }
        else {
            ProgressCircular.Show( "Loading..." );
            StartCoroutine( OnClickView_CO() );
        }
    }

    private IEnumerator OnClickView_CO() {
        // Yielding null resumes on the next frame, so the indicator shown by OnClickView is
        // displayed before the work below runs; afterwards the indicator is hidden if it still
        // exists and the hover state is cleared.
        yield return null;

        HomeScreen.Current.CurrentModelBasic = ModelInfo.ModelBasic;
        HomeScreen.Current.CurrentModelDetail = ModelInfo.ModelDetail;
        ++ModelInfo.ModelBasic.nViewCnt;
        ++ModelInfo.ModelDetail.nViewCnt;
        PriviNexAPIForGallery.Instance.GetModelDetail_Async( ModelInfo.ModelBasic.idModel );
        if( ProgressCircular.current != null ) {
            ProgressCircular.Hide();
        }
        HomeScreen.Current.Mode = HomeScreen.ModeT.ModelDetail;
        OnHover( false );
    }

    private void OnClickLike() {
        // Logged-out users get the login dialog, created only when none is open, and the like
        // state stays unchanged.
        if( PriviNexManager.Instance.IsLoggedIn == false ) {
            if( LogInDialog.current == null ) {
                LogInDialog.Instantiate();
            }
        }
        else {
            _OnClickLike();
        }
    }

    private void _OnClickLike() {
        // The flag, tab and counts change locally next to the ToggleLike call, and no result of
        // that call is checked. Example: a model with 5 likes shows 6 after liking and 5 again
        // after unliking.
        ModelInfo.IsLiked = !ModelInfo.IsLiked;
        m_TabControl_Liked.SetActiveTab( ModelInfo.IsLiked ? 1 : 0, true );
        PriviNexAPIForGallery.Instance.ToggleLike( ModelInfo.ModelBasic.idModel );
        ModelInfo.ModelBasic.nLikesCnt += ModelInfo.IsLiked ? 1 : -1;
        // The detail record's count is touched only when IsReadyModelDetail is true.
        if( ModelInfo.IsReadyModelDetail ) {
            ModelInfo.ModelDetail.nLikesCnt += ModelInfo.IsLiked ? 1 : -1;
        }
        ApplyInfo();
    }

    private void OnHover( bool isOver ) {
        if( ModelInfo == null ) {
            return;
        }

        if( isOver ) {
            if( m_TabControl_Liked != null ) {
                m_TabControl_Liked.SetActiveTab( ModelInfo.IsLiked ? 1 : 0, true );
            }
            m_GameObject_DescArea.SetActive( true );
        }
        else {
            // Leaving the tile hides the description unless the pointer is now over one of the two
            // like tabs or the view button, so moving between those controls keeps it open; with
            // no current touch it hides.
            if( UICamera.currentTouch == null ||
                ( UICamera.currentTouch.current != m_TabControl_Liked.m_ContentList[ 0 ].gameObject &&
                UICamera.currentTouch.current != m_TabControl_Liked.m_ContentList[ 1 ].gameObject &&
                UICamera.currentTouch.current != m_Button_View.gameObject ) ) {
                m_GameObject_DescArea.SetActive( false );
            }
        }
    }

    private void ApplyInfo() {
        if( ModelInfo == null ) {
            m_UILabel_Title.text = string.Empty;
            m_UILabel_Liked.text = string.Empty;
            m_Sprite_Indicator.gameObject.SetActive( false );
            return;
        }

        // Own models show no like controls, and their indicator appears only for statusModel 1.
        // Other models always show the indicator, pick its sprite by bDownloadable, and show the
        // like count and tab.
        if( ModelInfo.ModelBasic.isMine ) {
            m_GameObject_Liked.SetActive( false );
            if( ModelInfo.ModelBasic.statusModel == 1 ) {
                m_Sprite_Indicator.gameObject.SetActive( true );
                m_Sprite_Indicator.spriteName = "ic-people-16-px";
            }
            else {
                m_Sprite_Indicator.gameObject.SetActive( false );
            }
        }
        else {
            m_Sprite_Indicator.gameObject.SetActive( true );

            m_GameObject_Liked.SetActive( true );
            m_UILabel_Liked.text = ModelInfo.NumOfLikes.ToString();

            if( ModelInfo.ModelBasic.bDownloadable ) {
                m_Sprite_Indicator.spriteName = "downloadable-16-px";
            }
            else {
                m_Sprite_Indicator.spriteName = "view-only-16-px";
            }

            m_TabControl_Liked.SetActiveTab( ModelInfo.IsLiked ? 1 : 0, true );
        }

        m_UILabel_Title.text = ModelInfo.Title;
    }

    /// <summary>
    /// Both like tab items get hover and click handlers, and a click on either one toggles the like
    /// rather than selecting that tab.
    /// </summary>
    void Start() {
        EventDelegate.Add( m_Button_View.onClick, OnClickView );
        m_Button_View.GetComponent<UIEventListener>().onHover += ( obj, isOver ) => { OnHover( isOver ); };

        foreach( var item in m_TabControl_Liked.m_ContentList ) {
            item.GetComponent<UIEventListener>().onHover += ( obj, isOver ) => { OnHover( isOver ); };
            item.GetComponent<UIEventListener>().onClick += ( obj ) => OnClickLike();
        }
    }
}
