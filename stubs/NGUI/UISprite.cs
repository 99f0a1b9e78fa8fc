// Stand-in for NGUI's UISprite: a widget that names its atlas sprite.
public class UISprite : UIWidget
{
    public string spriteName;
}
