/*
 * Converts the config record to and from one comma-separated line, "UserId,KeepLoggedIn,Port", for
 * example "u1,True,6190".
 */
using System;

namespace Script.Preference.PriviNexConfig
{
    public class PriviNexConfigPlayerPrefFormatter : BaseConfigSettingFormatter<PriviNexConfigData>
    {
        public override PriviNexConfigData ParseSettingsValues(string settingValues)
        {
            string[] parsedValues = settingValues.Split(',');

            // A user id that contains a comma produces more than three tokens and is rejected
            // here.
            if (parsedValues.Length != 3)
                throw new Exception(InvalidParsedTokensMessage);

            // bool.Parse accepts the "True"/"False" text that WriteToString produces; both parsers
            // throw FormatException on malformed tokens.
            PriviNexConfigData parsedConfig = new(parsedValues[0], bool.Parse(parsedValues[1]), int.Parse(parsedValues[2]));

            return parsedConfig;
        }

        public override string WriteToString(PriviNexConfigData configData)
        {
            return $"{configData.UserId},{configData.KeepLoggedIn}," +
                $"{configData.LastUsedPortNumberForBuildTogether}";
        }
    }
}
