/*
 * Binds one checkbox to the instruction maker's auto flip symbol preference. Start snapshots the
 * stored value and shows it in the checkbox. Each click toggles the preference at once and redraws
 * the box, and a cancel from the preferences window writes the snapshot back.
 */
using UnityEngine;

public class Ins_Preference_General : MonoBehaviour
{
    public SBButton autoFlipSymbol_CheckBox;
    
    private bool m_originalAutoFlipSymbol;
    
    private void HandleCancel()
    {
        
        // The click handler writes the preference immediately, so cancel must restore the value
        // captured in initComponenets; the checkbox itself is not redrawn here.
        Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation = m_originalAutoFlipSymbol;
    }

    private void Start()
    {
        // The snapshot has to be taken before initEventListener makes clicks possible, or cancel
        // would restore an already toggled value.
        initComponenets();
        initEventListener();
    }

    private void updateAutoFlipSymbolOption()
    {
        autoFlipSymbol_CheckBox.IsChecked = Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;
    }

    private void initComponenets()
    {
        m_originalAutoFlipSymbol = Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;
        updateAutoFlipSymbolOption();
    }

    private void initEventListener()
    {
        EventDelegate.Add(autoFlipSymbol_CheckBox.onClick, delegate () {
            Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation = !Preferences.Instance.InstructionMakerPref.IsAddFlipSymbolUponChangingOrientation;
            updateAutoFlipSymbolOption();
        });

        PreferencesWindow.onCancel += HandleCancel;
    }
    

    void OnDestroy()
    {
        // Removes the static subscription so a later cancel does not reach a destroyed panel.
        PreferencesWindow.onCancel -= HandleCancel;
    }
}
