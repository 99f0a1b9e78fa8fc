/// <summary>
/// One colour of the official colour definition JSON; channels are 0 to 255.
/// </summary>
public class PartnerColor
{
    public class RGBA
    {
        public int r;

        public int g;

        public int b;

        public int a;
    }

    public int colorId;

    public string name;

    public bool inPortfolio;

    public bool isActive;

    public RGBA rgba;

    public string materialType;
}
