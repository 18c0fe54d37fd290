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

        /// <summary>The folder that holds every file of this run.</summary>
        public static string Base;

        public static string Personal;

        [ModuleInitializer]
        public static void Init()
        {
            Base = Path.Combine(Path.GetTempPath(), "torrovel-tests-" + Guid.NewGuid().ToString("N"));
            Personal = Path.Combine(Base, "Documents");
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
            string root = Path.Combine(Base, Guid.NewGuid().ToString("N"));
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

        /// <summary>
        /// Writes a document folder: an mb_documento index listing the pages, and for each page
        /// &lt;page&gt;/&lt;page&gt;.xml holding the given obj elements.
        /// </summary>
        public static void WriteDocument(string pubPath, string folder, string id, string[] pages, params XElement[] firstPageObjects)
        {
            string path = Path.Combine(pubPath, folder);
            var index = new XElement("mb_documento", new XAttribute("idDocumento", id), new XElement("titolo", "Doc " + id),
                new XElement("larghezza", 768), new XElement("altezza", 1024));
            foreach (string page in pages)
            {
                index.Add(new XElement("articolo", new XElement("path", page), new XElement("titolo", "Pagina " + page)));
                var art = new XElement("mb_articolo", new XAttribute("width", "768.5"), new XAttribute("height", "1024"),
                    new XAttribute("x", "0"), new XAttribute("y", "0"), new XAttribute("sfondo", page + ".jpg"));
                if (page == pages[0])
                {
                    art.Add(firstPageObjects);
                }
                Directory.CreateDirectory(Path.Combine(path, page));
                new XDocument(art).Save(Path.Combine(path, page, page + ".xml"));
            }
            WritePub(pubPath, folder, index);
        }

        /// <summary>
        /// A publication of two documents, D1 with pages a1 a2 and D2 with pages b1 b2 b3.
        /// </summary>
        public static Pubblicazione TwoDocumentPub(params XElement[] firstPageObjects)
        {
            string path = WritePub(Settings.DocPath, "P2.mbp", PubIndex("P2", "Due documenti", "2024-01-15",
                new XElement("documento", new XAttribute("path", "d1")), new XElement("documento", new XAttribute("path", "d2"))));
            WriteDocument(path, "d1", "D1", new[] { "a1", "a2" }, firstPageObjects);
            WriteDocument(path, "d2", "D2", new[] { "b1", "b2", "b3" });
            var pub = new Pubblicazione(path);
            pub.LoadDocuments();
            return pub;
        }

        /// <summary>
        /// Writes a zip of the given entries; a name ending in "/" is a folder entry.
        /// </summary>
        public static void MakeZip(string path, params (string Name, string Content)[] entries)
        {
            using var zip = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create);
            foreach (var (name, content) in entries)
            {
                var entry = zip.CreateEntry(name);
                if (!name.EndsWith("/"))
                {
                    using var writer = new StreamWriter(entry.Open());
                    writer.Write(content);
                }
            }
        }

        /// <summary>
        /// A loopback port that is free now.
        /// </summary>
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static XElement Obj(string name, params object[] content)
        {
            var el = new XElement("obj", new XAttribute("name", name), new XAttribute("type", "t"), new XAttribute("x", "1.5"),
                new XAttribute("y", "2"), new XAttribute("width", "10"), new XAttribute("height", "20"));
            el.Add(content);
            return el;
        }
    }
}
