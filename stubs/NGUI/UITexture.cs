// Stand-in for NGUI's UITexture: a widget that shows a texture.
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
