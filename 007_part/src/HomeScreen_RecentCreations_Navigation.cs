/*
 * Two-page pager for the recent creations list. Prev and page 1 set Index to 0, Next and page 2
 * set it to 1, and each click redraws the buttons and raises the static onChanged event. Current
 * exposes the live instance from Start until OnDestroy, so HomeScreen_RecentCreations can read
 * Index and request button updates.
 */
using System;
using System.Linq;
using UnityEngine;

public class HomeScreen_RecentCreations_Navigation : MonoBehaviour {
    public delegate void VoidDelegate();
    public static VoidDelegate onChanged;
    public static HomeScreen_RecentCreations_Navigation Current;
    public SBButton m_Button_Prev;
    public SBButton m_Button_Next;
    public SBButton m_Button_1;
    public SBButton m_Button_2;
    /// <summary>
    /// The page number, set to 0 or 1 by the click handlers. The recent creations list skips Index
    /// times three paths.
    /// </summary>
    public int Index = 0;

    private void OnClick_1() {
        Index = 0;
        UpdateButtonsState();
        NotifyChanged();
    }

    private void OnClick_2() {
        Index = 1;
        UpdateButtonsState();
        NotifyChanged();
    }

    private void NotifyChanged() {
        if( onChanged != null ) {
            onChanged.Invoke();
        }
    }

    public void Show( bool bShow = true ) {
        gameObject.SetActive( bShow );
    }

    public void UpdateButtonsState() {
        // Up to three paths fit on one page, so the whole pager is hidden below four. Index is not
        // reset here.
        if( Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count < 4 ) {
            gameObject.SetActive( false );    // if the number of model included in RecentlyOpenedModelPathList is under 4 then hide this button
        }
        else {
            gameObject.SetActive( true );   // else show this button
        }

        // Page 1 disables Prev and checks button 1; page 2 mirrors this by disabling Next and
        // checking button 2.
        if( Index == 0 ) {
            m_Button_Prev.enabled = false;
            m_Button_Next.enabled = true;
            m_Button_1.IsChecked = true;
            m_Button_2.IsChecked = false;
            m_Button_1.SetState( SBButtonColor.State.Pressed, true );
            m_Button_2.SetState( SBButtonColor.State.Normal, true );
            m_Button_Prev.SetState( SBButtonColor.State.Disabled, true );
            m_Button_Next.SetState( SBButtonColor.State.Normal, true );
        }
        else {
            m_Button_Prev.enabled = true;
            m_Button_Next.enabled = false;
            m_Button_1.IsChecked = false;
            m_Button_2.IsChecked = true;
            m_Button_1.SetState( SBButtonColor.State.Normal, true );
            m_Button_2.SetState( SBButtonColor.State.Pressed, true );
            m_Button_Prev.SetState( SBButtonColor.State.Normal, true );
            m_Button_Next.SetState( SBButtonColor.State.Disabled, true );
        }
    }

    private void InitEventHandler() {
        EventDelegate.Add( m_Button_Prev.onClick, OnClick_1 );
        EventDelegate.Add( m_Button_Next.onClick, OnClick_2 );
        EventDelegate.Add( m_Button_1.onClick, OnClick_1 );
        EventDelegate.Add( m_Button_2.onClick, OnClick_2 );
    }

    void Start() {
        InitEventHandler();
        UpdateButtonsState();

        // Current is set only after the first update. While it is null, HomeScreen_RecentCreations
        // treats the page offset as 0.
        Current = this;
    }

    void OnDestroy() {
        Current = null;
    }
}
