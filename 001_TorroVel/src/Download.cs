/*
 * Describes a downloadable item with its state and purchase fields, and locates its installed copy
 * on disk. ImageKey derives a cache key from the title, publication date and size, while
 * GetLocalPath checks the expected location under the configured document folder.
 */
using System;
using System.IO;

namespace TorroVel
{
    public class Download
    {
        public string ID { get; set; }

        public Uri Uri { get; set; }

        public Uri ImageUri { get; set; }

        public string FileName { get; set; }

        public string RelativePath { get; set; }

        public string Titolo { get; set; }

        public string Autore { get; set; }

        public DateTime DataPubblicazione { get; set; }

        public DateTime DataScadenza { get; set; }

        public DownloadStato Stato { get; set; }

        public string Tipo { get; set; }

        public long Dimensione { get; set; }

        public string ImageKey
        {
            get
            {
                // The date is formatted with the current culture, so the same item can hash to a
                // different key under another culture.
                return Utils.md5(this.Titolo + "_" + this.DataPubblicazione.ToString() + "_" + this.Dimensione.ToString());
            }

        }

        public string IdDb { get; set; }

        public string IapID { get; set; }

        public bool IapAcquistato { get; set; }

        public DateTime IapDataAcquisto { get; set; }

        public string IapPrezzo { get; set; }

        public Download() 
        {
            IapID = "";
        }

        /// <summary>
        /// Looks in the document folder joined with RelativePath's directory. A pdf resolves to its
        /// FileName, and an mb item to a folder named ID plus ".mbp": ID abc with RelativePath
        /// x/abc.zip gives docs/x/abc.mbp. Returns null when that file or folder is absent or the
        /// type is anything else.
        /// </summary>
        public string GetLocalPath() 
        {
            string path = ID;
            string bPath = System.IO.Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath,
                                       System.IO.Path.GetDirectoryName(RelativePath));
            if (Tipo == "pdf")
            {
                path = FileName;
                bPath = System.IO.Path.Combine(bPath, path);
                if (System.IO.File.Exists(bPath))
                    return bPath;
                else
                    return null;
            }
            if (Tipo == "mb")
            {
                path += ".mbp";
                bPath = System.IO.Path.Combine(bPath, path);
                if (System.IO.Directory.Exists(bPath))
                    return bPath;
                else
                    return null;
            }
            return null;
        }
    }
}
