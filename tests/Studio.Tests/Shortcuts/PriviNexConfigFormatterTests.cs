/*
 * Checks that the player-pref formatter writes user id, keep-logged-in flag and port as one
 * comma-separated string and parses that string back field by field. A string with one field too
 * many, as a user id containing a comma would give, makes parsing throw.
 */
using System;
using Script.Preference.PriviNexConfig;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class PriviNexConfigFormatterTests
    {
        [Fact]
        public void ConfigIsWrittenAsOneStringAndReadBackButAUserIdWithACommaIsRefused()
        {
            var formatter = new PriviNexConfigPlayerPrefFormatter();
            var text = formatter.WriteToString(new PriviNexConfigData("abc", true, 6200));
            // Worked example: "abc", true and 6200 are written as "abc,True,6200".
            Assert.Equal("abc,True,6200", text);
            var read = formatter.ParseSettingsValues(text);
            Assert.Equal(("abc", true, 6200), (read.UserId, read.KeepLoggedIn, read.LastUsedPortNumberForBuildTogether));

            // Four comma-separated fields instead of three cause a plain Exception.
            Assert.Throws<Exception>(() => formatter.ParseSettingsValues("a,b,True,6200"));
        }
    }
}
