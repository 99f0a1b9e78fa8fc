/*
 * Covers two SDK stores kept on disk. One is the key-value settings in SettingsStorage.json under
 * the persistent data path. The other is the locale chosen by the localization manager from an
 * override, a saved choice or the device. Fresh SettingsStorage and LocalizationManager instances
 * are built beside the running SDK to show what a restart would read back. Dispose runs Cleanup
 * after every test.
 */
using System;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.Base;
using LEGO.IntegrationSDK.Base.Setup;
using Xunit;

namespace Studio.Tests.IntegrationSDK
{
    public class SettingsAndLocalizationTests : IDisposable
    {
        public void Dispose() => SignInStandIn.Run(LEGORoot.Cleanup());

        [Fact]
        public void SettingsStorageKeepsItsValuesAcrossARestart()
        {
            SignInStandIn.StartProgram();
            LEGORoot.settingsStorage.SetString("name", "value");
            LEGORoot.settingsStorage.SetInt("count", 3);
            LEGORoot.settingsStorage.SetBool("flag", true);
            // Setting and then deleting "count" checks that a deletion is persisted as well as the
            // writes.
            LEGORoot.settingsStorage.DeleteInt("count");

            // No save is called; the second instance reads what the running storage has already
            // written.
            var restarted = new SettingsStorage();
            restarted.Initialize();

            Assert.Equal("value", restarted.GetString("name"));
            Assert.False(restarted.HasInt("count"));
            Assert.True(restarted.GetBool("flag"));
        }

        [Fact]
        public void AnEmptySettingsFileStillLetsTheSdkStart()
        {
            SignInStandIn.StartProgram();
            SignInStandIn.Run(LEGORoot.Cleanup());
            // The file is emptied after Cleanup, so the next Initialize meets a zero-length
            // settings file.
            System.IO.File.WriteAllText(UnityEngine.Application.persistentDataPath + "/SettingsStorage.json", "");

            LEGORoot.Initialize();
            // Polls until the sign-in service has initialized before the storage is used.
            SignInStandIn.WaitFor(() => LEGORoot.legoIdService.isInitialized);
            LEGORoot.settingsStorage.SetString("k", "v");

            Assert.Equal("v", LEGORoot.settingsStorage.GetString("k"));
        }

        [Fact]
        public void LocaleComesFromTheSavedChoiceAndChangeLanguageSavesIt()
        {
            SignInStandIn.StartProgram();
            Assert.Equal("en_us", LEGORoot.localizationManager.CurrentLocale.FullLocale); // the device's (no override)
            LEGORoot.settingsStorage.SetString("SelectedLocale", "de_de");

            var localization = new LocalizationManager();
            localization.Initialize();
            string changedTo = null;
            localization.OnLanguageChangedEvent += locale => changedTo = locale.FullLocale;

            // FullLocale uses an underscore and SiteCoreLocale a hyphen, so the saved "de_de"
            // comes back as "de-de".
            Assert.Equal("de-de", localization.CurrentLocale.SiteCoreLocale);
            Assert.Equal("Anmelden", localization.GetText("LEGOID_SignIn"));
            Assert.Equal("Create account", localization.GetText("LEGOID_Register")); // from the fallback locale
            // The hyphenated, upper-case "fr-FR" is accepted. It is reported and saved as "fr_fr".
            localization.ChangeLanguage("fr-FR");
            Assert.Equal("fr_fr", changedTo);
            Assert.Equal("fr_fr", LEGORoot.settingsStorage.GetString("SelectedLocale"));
        }

        [Fact]
        public void OverrideLocaleWinsOverTheDeviceAndUnknownOnesFallBack()
        {
            SignInStandIn.StartProgram();
            // OverrideLocale is static and is reset in finally, so other tests see no override.
            SetupData.OverrideLocale = "fr_fr";
            try
            {
                var localization = new LocalizationManager();
                localization.Initialize();
                Assert.Equal("fr_fr", localization.CurrentLocale.FullLocale);

                // A locale without a table is not kept; the current locale falls back to en_us.
                localization.ChangeLanguage("ja_jp");
                Assert.Equal("en_us", localization.CurrentLocale.FullLocale);
            }
            finally
            {
                SetupData.OverrideLocale = null;
            }
        }
    }
}
