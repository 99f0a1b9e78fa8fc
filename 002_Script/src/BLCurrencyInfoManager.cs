using System.Collections.Generic;

/// <summary>
/// The currencies prices can be shown in. Price guides are asked for in the chosen currency, so
/// each rate is 1.
/// </summary>
public class BLCurrencyInfoManager
{
    private static BLCurrencyInfoManager s_instance;

    private readonly List<CurrencyInfo> _currencyInfos = new List<CurrencyInfo>
    {
        new CurrencyInfo { name = "US Dollar", code = "USD" },
        new CurrencyInfo { name = "Euro", code = "EUR" },
        new CurrencyInfo { name = "British Pound", code = "GBP" },
        new CurrencyInfo { name = "Norwegian Krone", code = "NOK" }
    };

    public static BLCurrencyInfoManager Instance => s_instance ??= new BLCurrencyInfoManager();

    public ICollection<CurrencyInfo> getCurrencyInfos()
    {
        return _currencyInfos;
    }
}
