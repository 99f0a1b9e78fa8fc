using UnityEngine;

/// <summary>
/// A popup item with an icon (such as a check mark) and a submenu indicator.
/// </summary>
public class SBMenuItem_Style1 : SBMenuItem
{
    public void showIcon(bool isShow, string spriteName)
    {
        Transform icon = transform.Find("icon");
        if (icon != null)
        {
            icon.gameObject.SetActive(isShow);
            UISprite sprite = icon.GetComponent<UISprite>();
            if (sprite != null && spriteName != null)
            {
                sprite.spriteName = spriteName;
            }
        }
    }

    public void showIndicator(bool isShow)
    {
        Transform indicator = transform.Find("indicator");
        if (indicator != null)
        {
            indicator.gameObject.SetActive(isShow);
        }
    }
}
