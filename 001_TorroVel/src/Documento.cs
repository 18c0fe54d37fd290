/*
 * Loads a document folder. The path constructor reads the mb_documento root of index.xml for the
 * title and an ID, using idDocumento and falling back to idPubblicazione. LoadArticoli then builds
 * one Articolo per articolo element. Most other properties are plain settable values not filled
 * here. LocalPath, TestiXmlIsReadable and GetArticoliDouble work on the loaded path and page list,
 * the last one grouping pages into pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using Android.Net;

namespace TorroVel
{
    public class Documento
    {
        public string ID { get; set; }

        public string NomeFile { get; set; }

        public string Versione { get; set; }

        public string Script { get; set; }

        public string Titolo { get; set; }

        public int Larghezza { get; set; }

        public int Altezza { get; set; }

        public List<Articolo> Articoli { get; set; }

        public bool VisioneBarre { get; set; }
        
        public bool GestioneBarre { get; set; }

        public bool Swipe { get; set; }

        public bool AbilitaZoom { get; set; }

        public string Autore { get; set; }

        public string Orientamento { get; set; }

        public bool AutoOrients { get; set; }

        public DateTime DataPubblicazione { get; set; }

        public DateTime DataScadenza { get; set; }

        public int coloreFondo { get; set; }

        public string Copertina { get; set; }

        public int RotNumPage { get; set; }

        public bool IsPDF { get; set; }

        public string Path { get; set; }

        public string LocalPath
        {
            get
            {
                // Strips the configured document root from Path and trims slashes; a root of
                // /data/docs and a Path of /data/docs/abc.mbp give abc.mbp. Replace removes the
                // root wherever it occurs in the string.
                var settingspath = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);
                return Path.Replace(settingspath.FullName, "").Trim('/');
            }
        }

        public bool NoteUtenti { get; set; }

        public bool BookPage { get; set; }

        public bool ScrollVerticale { get; set; }

        public DocumentOS OS { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        public bool SearchText { get; set; }

        public Documento() 
        {
        }

        /// <summary>
        /// If the folder or index.xml is missing, the object stays empty, with Path and Articoli
        /// null.
        /// </summary>
        public Documento(string path) 
        {
            if (!System.IO.Directory.Exists(path))
                return;

            var xmlFilePath = System.IO.Path.Combine(path, "index.xml");
            if (!System.IO.File.Exists(xmlFilePath))
                return;

            // A missing titolo element throws out of the constructor.
            var documento = XDocument.Load(xmlFilePath).Element("mb_documento");

            this.Path = path;
            this.Titolo = documento.Element("titolo").Value;

            if (documento.Attribute("idDocumento") != null)
                this.ID = XMLUtils.GetStringValue(documento.Attribute("idDocumento"));
            else
                this.ID = XMLUtils.GetStringValue(documento.Attribute("idPubblicazione"));
                

            LoadArticoli();
        }

        /// <summary>
        /// Reads index.xml again rather than reusing the constructor's copy, so it can be called on
        /// its own once Path is set.
        /// </summary>
        public void LoadArticoli()
        {
            string path = System.IO.Path.Combine(this.Path, "index.xml");
            if (!System.IO.File.Exists(path))
                return;
            var documento = XDocument.Load(path).Element("mb_documento");

            List<Articolo> articoli = new List<Articolo>();

            var artNodes = from a in documento.Descendants("articolo")
                           select a;

            // index advances only after a page is built, so numbering has no gaps: if the second
            // entry throws, the third still becomes page 2. The log names the number the failed
            // entry would have had.
            int index = 1;
            foreach (var artNode in artNodes)
            {
                try
                {
                    var art = new Articolo(artNode, index, Path);
                    // ID is assigned after construction, so Articolo's constructor cannot see it.
                    art.IdDocumento = ID;
                    index++;
                    articoli.Add(art);
                }
                catch (Exception e)
                {
                    Utils.WriteLog("Errore lettura articolo " + index.ToString(), e.Message);
                }
            }

            Articoli = articoli;
        }

        /// <summary>
        /// Returns true only when testi.xml exists, parses and has at least one non-empty
        /// textFrame; a missing or malformed file is logged and reported as false.
        /// </summary>
        public bool TestiXmlIsReadable()
        {
            string path = System.IO.Path.Combine(Path, "testi.xml");
            try
            {
                int tf = (from el in XDocument.Load(path).Descendants("textFrame")
                        where el.Value != ""
                        select el).Count();
                if (tf > 0)
                    return true;

                return false;
            }
            catch (Exception e)
            {
                Utils.WriteLog("TestiXmlIsReadable", e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Groups pages in pairs and leaves an odd last page alone. With bookPage, a null goes
        /// before the first page so that page stands alone: five pages give [null,1],[2,3],[4,5],
        /// and without bookPage they give [1,2],[3,4],[5]. An empty page list gives no groups.
        /// </summary>
        public List<List<Articolo>> GetArticoliDouble(bool bookPage = false) 
        {
            var dubList = new List<List<Articolo>>();
            var artList = new List<Articolo>();
            for (int i = 0; i < Articoli.Count; i++)
            {
                if (i == 0 & bookPage)
                {
                    artList.Add(null);
                }

                artList.Add(Articoli[i]);
                if (artList.Count == 2 || i == Articoli.Count - 1)
                {
                    dubList.Add(artList);
                    artList = new List<Articolo>();
                }
            }
            return dubList;
        }
    }
}
