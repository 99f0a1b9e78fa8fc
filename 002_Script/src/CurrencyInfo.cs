/// <summary>
/// A currency prices are shown in: its name, code and exchange rate from the price currency.
/// </summary>
public class CurrencyInfo
{
    public string name;
    public string code;
    public float exRate = 1f;
}
