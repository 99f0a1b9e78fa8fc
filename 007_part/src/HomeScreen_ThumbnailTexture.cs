/*
 * Shows one image thumbnail inside a 60-pixel box with its aspect kept, sizes its background
 * sprite to match, and passes its image record to onClick when clicked.
 */
using UnityEngine;

public class HomeScreen_ThumbnailTexture : MonoBehaviour
{
    public delegate void BLMImageWithThumbDelegate(BLMImageWithThumb fileInfo);

    public BLMImageWithThumbDelegate onClick = null;

    public GameObject m_GameObject_Highlight;
    public UITexture m_Texture;

    public void SetHighLight(bool enable)
    {
        this.m_GameObject_Highlight.SetActive(enable);
    }

    public bool IsOnLoading { get; set; }

    /// <summary>
    /// The longer side becomes 60 and the other side scales with it, then odd sizes are raised to
    /// even. Example: 100 x 55 gives 60 x 33, then 60 x 34, with the sprite 44 high.
    /// </summary>
    public void SetTexture(Texture2D texture)
    {

        if (texture.width == texture.height)
        {
            this.m_Texture.width = 60;
            this.m_Texture.height = 60;
        }
        else if (texture.width > texture.height)
        {
            this.m_Texture.width = 60;
            this.m_Texture.height = Mathf.RoundToInt(60f / texture.width * texture.height);
        }
        else
        {
            this.m_Texture.height = 60;
            this.m_Texture.width = Mathf.RoundToInt(60f / texture.height * texture.width);
        }

        this.m_Texture.width += this.m_Texture.width % 2;
        this.m_Texture.height += this.m_Texture.height % 2;
        this.GetComponent<UISprite>().height = this.m_Texture.height + 10;

        this.m_Texture.mainTexture = texture;
        this.m_Texture.transform.localPosition = Vector3.zero;
        this.GetComponent<UISprite>().UpdateAnchors();
    }

    public BLMImageWithThumb blmImageWithThumb {get;set;}
    private void OnClick()
    {
        if (this.onClick != null) this.onClick(this.blmImageWithThumb);
    }
}
