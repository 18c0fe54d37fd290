/*
 * Checks that settings handed in as XML fill a Settings object while absent or unreadable ones
 * keep their defaults, and that preferences saved to the Personal folder load back intact.
 */
using System;
using System.IO;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class SettingsTests
    {
        private static Settings LoadFresh(string xml)
        {
            // The true flag lets Activator use a non-public constructor, giving a manager apart
            // from the shared one TestHost configured.
            var manager = (ISettingsManager)Activator.CreateInstance(typeof(SettingsManager), true);
            manager.AndroidGetSettings = s => xml;
            return manager.Settings;
        }

        [Fact]
        public void SettingsHandedInSetTheirValuesAndTheRestKeepDefaults()
        {
            // TestHost's XML names NorraniaVersion and Carrello, read here as InpubVersion and
            // CartEnabled; ReadPdf and Ibeacon are absent from it, so they show defaults.
            Settings settings = TestHost.Settings;
            Assert.Equal("app1", settings.AppId);
            Assert.Equal("3.2.1", settings.InpubVersion);
            Assert.True(settings.CartEnabled);
            Assert.Equal("client", settings.ApiClientId);
            Assert.True(settings.ReadPdf);
            Assert.False(settings.Ibeacon);
        }

        [Fact]
        public void MalformedSettingsLeaveTheDefaults()
        {
            // The closing Settings tag is missing, so even the AppId it holds must stay null.
            Settings settings = LoadFresh("<Settings><AppId>x</AppId>");
            Assert.Null(settings.AppId);
            Assert.Equal("1.0.0", settings.InpubVersion);
            Assert.False(settings.CartEnabled);
        }

        [Fact]
        public void PreferencesSavedToThePersonalFolderLoadBack()
        {
            var prefs = TestHost.Preferences;
            prefs.CartUserName = "Ada & co";
            prefs.EdicolaOrder = 2;
            // The & and < must survive the save and reload as text.
            prefs.PinCode = "1<2&3";
            DataManager.Get<IPreferencesManager>().Save();
            Assert.True(File.Exists(Path.Combine(TestHost.Personal, "torroVel.Preferences.xml")));

            // A fresh manager reads the file back, not the values held in memory.
            var reloaded = (IPreferencesManager)Activator.CreateInstance(typeof(PreferencesManager), true);
            Assert.Equal("Ada & co", reloaded.Preferences.CartUserName);
            Assert.Equal(2, reloaded.Preferences.EdicolaOrder);
            Assert.Equal("1<2&3", reloaded.Preferences.PinCode);
        }
    }
}
