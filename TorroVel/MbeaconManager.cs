/*
 * Keeps the list of beacon-linked publications in an mbeacon.xml file next to the notes folder,
 * along with an in-memory copy. SaveDevice rewrites the file from the current publications,
 * LoadDevices reads it back into Devices sorted by document id, and DeleteDevice removes entries
 * by path. Mbeacon holds one entry, built from values or from a device element.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

using MobileFramework;

namespace TorroVel
{
    public class MbeaconManager
    {
        /// <summary>
        /// LoadDevices replaces this list rather than changing it, so code holding the old
        /// reference keeps the old entries.
        /// </summary>
        public static List<Mbeacon> Devices = new List<Mbeacon>();

        /// <summary>
        /// The file sits in the parent of NotePath and is created with an empty root/devices
        /// skeleton on first access, so readers can load it without checking. Each use evaluates
        /// this getter again.
        /// </summary>
        static string XPath
        {
            get
            {
                string path = Path.Combine(Path.Combine(DataManager.Get<ISettingsManager>().Settings.NotePath, ".."), "mbeacon.xml");

                if (!File.Exists(path))
                {
                    XDocument doc = new XDocument();
                    XElement root = new XElement("root");
                    root.Add(new XElement("devices"));

                    doc.Add(root);
                    doc.Save(path);
                }

                return path;
            }
        }

        public static void LoadDevices()
        {

            XDocument doc = XDocument.Load(XPath);

            List<Mbeacon> devices = new List<Mbeacon>();

            // Sorted by docId as a string, so "10" comes before "9".
            var deviceNodes = doc.Descendants("device").OrderBy(b => XMLUtils.GetStringValue(b.Attribute("docId")));
            foreach (var node in deviceNodes) 
            {
                Mbeacon dev = new Mbeacon(node);
                devices.Add(dev);
            }

            Devices = devices;
        }

        /// <summary>
        /// Removes every device element, then adds one per publication whose Major and Minor are
        /// both above zero, so a document with minor 0 gets no entry. The file is saved, but
        /// Devices changes only on the next LoadDevices.
        /// </summary>
        public static void SaveDevice()
        {
            XDocument doc = XDocument.Load(XPath);

            if (doc.Descendants("device").Count() > 0)
                doc.Descendants("device").Remove();

            var pubs = PubblicazioniManager.GetPubblicazioni("", 0, true);

            foreach (var pub in pubs)
            {
                if (pub.Major > 0 && pub.Minor > 0)
                {
                    string path = pub.LocalPath;

                    XElement node = new XElement("device");
                    node.Add(new XAttribute("docId", pub.ID));
                    node.Add(new XAttribute("titolo", pub.Titolo));
                    node.Add(new XAttribute("docPath", path));
                    node.Add(new XAttribute("minor", pub.Minor));
                    node.Add(new XAttribute("major", pub.Major));

                    doc.Descendants("devices").First().Add(node);
                }
            }

            doc.Save(XPath);
        }

        /// <summary>
        /// Matches docPath by exact string and returns false without saving when nothing matches.
        /// ToList copies the matches first, because removing nodes while enumerating the lazy query
        /// would disturb it.
        /// </summary>
        public static bool DeleteDevice(string path)
        {
            XDocument doc;
            doc = XDocument.Load(XPath);

            var devices = doc.Descendants("device").Where(d => d.Attribute("docPath").Value == path);

            if (devices.Count() == 0)
                return false;

            foreach (var node in devices.ToList())
                node.Remove();

            doc.Save(XPath);

            return true;
        }
    }


    public class Mbeacon
    {
        /// <summary>
        /// minor defaults to 0, which SaveDevice never writes to the file.
        /// </summary>
        public Mbeacon(string id, string title, string path, ushort major, ushort minor = 0)
        {
            DocId = id;
            Title = title;
            Major = major;
            Minor = minor;
            DocPath = path;
        }
        /// <summary>
        /// The int values are cast to ushort, so in the default unchecked context a stored 70000
        /// becomes 4464.
        /// </summary>
        public Mbeacon(XElement node)
        {
            DocId = XMLUtils.GetStringValue(node.Attribute("docId"));
            Title = XMLUtils.GetStringValue(node.Attribute("titolo"));
            DocPath = XMLUtils.GetStringValue(node.Attribute("docPath"));
            Minor = (ushort) XMLUtils.GetIntValue(node.Attribute("minor"));
            Major = (ushort)XMLUtils.GetIntValue(node.Attribute("major"));     
        }

        public ushort Major;
        public ushort Minor;
        public string Title;
        public string DocId;
        public string DocPath;


        /// <summary>
        /// DocPath is combined with the current DocPath setting, so it is treated as relative;
        /// Path.Combine returns an absolute DocPath unchanged.
        /// </summary>
        public string FullPath
        {
            get { return Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, DocPath); }
        }
    }
}
