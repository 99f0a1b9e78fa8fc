/*
 * Matches locale tags such as en-US, or zh-Hans-CN captured as zh, Hans- and CN.
 */
using System.Text.RegularExpressions;

public class LocaleUtils  {

    public static readonly Regex localePattern = new Regex("^([a-zA-Z]{2,3})[-_](.*[-_])?([a-zA-Z]{2})(@calendar=(buddhist|japanese|gregorian))?$");
}
