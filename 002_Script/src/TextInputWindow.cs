/*
 * Shows a modal text-entry popup and hands the accepted text to a caller's callback. Instantiate
 * loads the prefab, fills in its labels, places it under an overlay panel and keeps dragging
 * inside the root panel. Start then binds both the Okay button and the field's submit to
 * OnClickOkay. OnClickOkay validates the text and either submits it and destroys the window or
 * shows an error. Start and OnDestroy add and remove the "PopUpDialog" event filter tag and the
 * overlay shadow as a pair, so each open window holds both until it is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class TextInputWindow : MonoBehaviour
{
    public string textCheckerFailureMessageFormat = "{0} is already used.";
    [SerializeField]
    private string _invalidCharacterMessageFormat = "Input contains invalid characters: {0}";
    /// <summary>
    /// Returns true when the entered text is acceptable; false keeps the window open and shows an
    /// error.
    /// </summary>
    public delegate bool StringBoolDelegate(string text);
    public delegate void StringDelegate(string text);
    public StringBoolDelegate textChecker;
    public StringDelegate onSubmit;
    public UIInput inputText;
    /// <summary>
    /// These characters are rejected before textChecker runs; null skips this check entirely.
    /// </summary>
    public ICollection<char> InvalidCharacters { get; set; }

    /// <summary>
    /// Empty arguments leave the prefab's own text in place. Any nonzero overlayIndex picks the
    /// second overlay panel, and if the chosen panel is not found the window is left unparented.
    /// </summary>
    public static TextInputWindow Instantiate(string label = "", string title = "", string defaultText = "", int overlayIndex = 0)
    {
        var original = Resources.Load("UI Elements/TextInputWindow");
        var newGameObject = (GameObject)Instantiate(original);
        var textInputWindow = newGameObject.GetComponent<TextInputWindow>();

        if (!string.IsNullOrEmpty(label))
        {
            textInputWindow.Message = label;
        }

        if (!string.IsNullOrEmpty(title))
        {
            textInputWindow.Title = title;
        }

        // The setter writes through inputText, which Start has not looked up yet at this point, so
        // the prefab must already have that field assigned.
        if (!string.IsNullOrEmpty(defaultText))
        {
            textInputWindow.DefaultText = defaultText;
        }

        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (overlayIndex != 0)
        {
            gameObjectForOverlay = GameObject.Find("PanelForOverlayDepth1");
        }

        if (gameObjectForOverlay != null)
        {
            newGameObject.transform.SetParent(gameObjectForOverlay.transform);
        }

        // Set after reparenting so the window keeps unit scale and sits centred in the overlay
        // panel.
        newGameObject.transform.localScale = Vector3.one;
        newGameObject.transform.localPosition = Vector3.zero;

        var uiDragObject = newGameObject.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = newGameObject.GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return textInputWindow;
    }

    public string ErrorMsg
    {
        set
        {
            // Null hides the label; any other value, even an empty one, shows it.
            var error = transform.Find("Panel").Find("ErrorMsg").GetComponent<UILabel>();
            if (value != null)
            {
                error.enabled = true;
            }
            else
            {
                error.enabled = false;
            }

            error.text = value;
        }
    }

    public string DefaultText
    {
        set
        {
            inputText.defaultText = value;
            inputText.value = value;
        }
    }

    public string Title { set { transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value; } }
    public string Message { set { transform.Find("Panel").Find("Label").GetComponent<UILabel>().text = value; } }

    private void OnClickOkay()
    {
        //check for invalid characters
        if (InvalidCharacters is not null)
        {
            // For example, with InvalidCharacters {'/', '*'} and input "a/b*", the message lists
            // "/ *" in the collection's order and nothing is submitted.
            var badchars = InvalidCharacters.Where(c => inputText.value.Contains(c)).ToList();
            if (badchars is { Count: > 0 })
            {
                ErrorMsg = string.Format(_invalidCharacterMessageFormat, string.Join(" ", badchars));
                return;
            }
        }

        if (textChecker != null)
        {
            // Text that matches the default after trimming and lowercasing passes without the
            // checker. For example, " Model A " is accepted against a default of "model a".
            if (textChecker(inputText.value) || (inputText.value.Trim().ToLower()).Equals(inputText.defaultText.Trim().ToLower()))
            {
                if (onSubmit != null)
                {
                    onSubmit(inputText.value);
                }

                Destroy(gameObject);
            }
            else
            {
                // An empty format falls back to the fixed wording.
                if (string.IsNullOrEmpty(textCheckerFailureMessageFormat))
                {
                    ErrorMsg = inputText.value + " is already used.";
                }
                else
                {
                    ErrorMsg = string.Format(textCheckerFailureMessageFormat, inputText.value);
                }
            }
        }
        else
        {
            if (onSubmit != null)
            {
                onSubmit(inputText.value);
            }

            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        inputText = transform.Find("Panel").Find("textInputField").GetComponent<UIInput>();
        inputText.selectAllTextOnFocus = true;
        inputText.isSelected = true;
        EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, this.OnClickOkay);
        EventDelegate.Add(inputText.onSubmit, this.OnClickOkay);

        // Closing through the title bar destroys the window without calling onSubmit.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (obj) =>
        {
            Destroy(gameObject);
        };
        PanelForOverlay.ShowShadow();
    }
}
