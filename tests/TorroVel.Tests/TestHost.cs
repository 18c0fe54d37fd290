using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using TorroVel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorroVel.Tests
{
    /// <summary>
    /// Does the host's part before any test: makes the Personal folder exist and hands in the
    /// settings XML, then gives each test its own data folders.
    /// </summary>
    public static class TestHost
    {
        public const string SettingsXml =
            "<Settings><DownloadUrl>http://127.0.0.1:1/</DownloadUrl><AppId>app1</AppId>" +
            "<NorraniaVersion>3.2.1</NorraniaVersion><Carrello>true</Carrello>" +
            "<ApiClientId>client</ApiClientId><ApiClientSecret>secret</ApiClientSecret></Settings>";

        public static string Personal;

        [ModuleInitializer]
        public static void Init()
        {
            Personal = Path.Combine(Path.GetTempPath(), "torrovel-tests-" + Guid.NewGuid().ToString("N"), "Documents");
            Directory.CreateDirectory(Personal);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Personal);
            DataManager.Get<ISettingsManager>().AndroidGetSettings = s => SettingsXml;
        }

        public static Settings Settings => DataManager.Get<ISettingsManager>().Settings;

        public static Preferences Preferences => DataManager.Get<IPreferencesManager>().Preferences;

        /// <summary>
        /// Points DocPath, SharedPath and NotePath at new folders under a new root; returns the root.
        /// </summary>
        public static string NewFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "torrovel-tests-" + Guid.NewGuid().ToString("N"));
            Settings.DocPath = Path.Combine(root, "docs");
            Settings.SharedPath = Path.Combine(root, "shared");
            Settings.NotePath = Path.Combine(root, "notes");
            Directory.CreateDirectory(Settings.DocPath);
            Directory.CreateDirectory(Settings.SharedPath);
            Directory.CreateDirectory(Settings.NotePath);
            return root;
        }

        public static XElement PubIndex(string id, string titolo, string date = "2024-01-15", params object[] content)
        {
            var el = new XElement("mb_pubblicazione", new XAttribute("idPubblicazione", id), new XAttribute("dataPubblicazione", date),
                new XElement("titolo", titolo), new XElement("larghezza", 768), new XElement("altezza", 1024));
            el.Add(content);
            return el;
        }

        /// <summary>
        /// Writes a .mbp folder with the given index root; returns its path.
        /// </summary>
        public static string WritePub(string dir, string name, XElement index)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(path);
            new XDocument(index).Save(Path.Combine(path, "index.xml"));
            return path;
        }
    }
}
