/*
 * Wraps one JSON reply from the server API and turns it into app objects. The constructor reads
 * the header fields once. The list and document readers then parse the "data" section on demand,
 * and only when Success is true. Each listed download is checked against its local copy under the
 * settings' document path to choose its status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Xml.Linq;

namespace TorroVel
{
    public class ServerApiResponse
    {
        /// <summary>
        /// Kept so GetValue and the readers can reach any key later; stays null with the
        /// parameterless constructor.
        /// </summary>
        private JObject _response;
        public JObject RawResponse => _response;

        public bool Success;
        public string Service = "";
        public string Version = "";
        public string App = "";
        public string LinkIos = "";
        public string LinkAnd = "";
        public string Error = "";

        public ServerApiResponse()
        {
        }

        public ServerApiResponse(JObject response)
        {
            // Any exception here is logged and turns the object into a failed reply with Error
            // "server_error". Examples are a null response, or a missing "success" key, where
            // indexing gives null and ToString throws.
            try
            {
                _response = response;
                // A JSON true prints as "True", so {"success": true} gives true; false or the
                // string "true" give false.
                Success = _response["success"].ToString() == "True";
                // Optional keys: a missing one reads as an empty string instead of throwing.
                Service = _response["service"] != null ? _response["service"].ToString() : "";
                Version = _response["version"] != null ? _response["version"].ToString() : "";
                App = _response["app"] != null ? _response["app"].ToString() : "";
                LinkIos = _response["linkIos"] != null ? _response["linkIos"].ToString() : "";
                LinkAnd = _response["linkAnd"] != null ? _response["linkAnd"].ToString() : "";
                Error = _response["error"] != null ? _response["error"].ToString() : "";
            }
            catch (Exception ex)
            {
                Utils.WriteLog("ServerApiResponse", ex.Message);
                Success = false;
                Error = "server_error";
            }
        }

        /// <summary>
        /// Returns a top-level key's text, or null when absent; nested objects come back as JSON
        /// text.
        /// </summary>
        public string GetValue(string key)
        {
            if (_response[key] != null)
            {
                return (_response[key]).ToString();
            }

            return null;
        }

        /// <summary>
        /// Builds documents from data.documents and sorts them by order. 1 puts the newest
        /// publication first, 2 sorts by author, 3 by expiry ascending, and any other value by
        /// title. A missing required key or an unparsable date or size throws, uncaught here.
        /// </summary>
        public List<Download> GetDownloads(int order = 0)
        {
            List<Download> downloads = new List<Download>();
            if (Success && _response["data"] != null)
            {
                JToken jdownloads = _response["data"]["documents"];
                foreach (JObject jd in jdownloads)
                {
                    Download down = new Download();
                    down.ID = jd["pub_id"].ToString();
                    down.IdDb = jd["id"].ToString();
                    down.Titolo = jd["title"].ToString();
                    down.Autore = jd["author"].ToString();
                    down.DataPubblicazione = DateTime.Parse(jd["publish_date"].ToString());
                    // An empty expire_date is stored as DateTime.MinValue, so with order 3 these
                    // documents sort before every dated one.
                    down.DataScadenza = jd["expire_date"].ToString() != "" ? DateTime.Parse(jd["expire_date"].ToString()) : DateTime.MinValue;
                    down.FileName = jd["file_name"].ToString();
                    down.RelativePath = jd["file_path"].ToString();
                    down.Tipo = jd["file_type"].ToString();
                    down.Dimensione = long.Parse(jd["file_size"].ToString());
                    down.ImageUri = new Uri(RestService.GetAPiUrl("thumb", down.IdDb) + "?=" + down.ImageKey);
                    down.Uri = new Uri(RestService.GetAPiUrl("download", down.IdDb));
                    // IAP fields are read only when in-app purchase is on. Each is optional and
                    // falls back to "", false or DateTime.MinValue.
                    if (DataManager.Get<ISettingsManager>().Settings.InAppPurchase)
                    {
                        down.IapID = jd["iap_bundle"] != null ? jd["iap_bundle"].ToString() : "";
                        down.IapAcquistato = jd["iap_purchased"] != null ? Boolean.Parse(jd["iap_purchased"].ToString()) : false;
                        down.IapDataAcquisto = jd["iap_purchase_date"] != null && jd["iap_purchase_date"].ToString() != "" ? DateTime.Parse(jd["iap_purchase_date"].ToString()) : DateTime.MinValue;
                    }
                    // Status comes last because it needs ID, RelativePath, Tipo and
                    // DataPubblicazione already set.
                    down.Stato = GetDownloadStato(down);
                    downloads.Add(down);
                }
            }

            switch (order)
            {
                case 1:
                    return downloads.OrderByDescending(d => d.DataPubblicazione).ToList();
                case 2:
                    return downloads.OrderBy(d => d.Autore).ToList();
                case 3:
                    return downloads.OrderBy(d => d.DataScadenza).ToList();
                default: // 0
                    return downloads.OrderBy(d => d.Titolo).ToList();
            }
        }

        /// <summary>
        /// Keeps server order; returns an empty list on failure or missing data.
        /// </summary>
        public List<DownDir> GetFolders()
        {
            List<DownDir> folders = new List<DownDir>();

            if (Success && _response["data"] != null)
            {
                JToken jdownloads = _response["data"]["folders"];
                foreach (JObject jd in jdownloads)
                {
                    DownDir dir = new DownDir();
                    dir.IdDb = jd["id"].ToString();
                    dir.Nome = jd["name"].ToString();
                    dir.Path = jd["path"].ToString();
                    folders.Add(dir);
                }
            }           

            return folders;
        }

        public List<Subscription> GetSubscriptions()
        {
            List<Subscription> subscriptions = new List<Subscription>();

            if (Success && _response["data"] != null)
            {
                JToken jdownloads = _response["data"]["subscriptions"];
                foreach (JObject jd in jdownloads)
                {
                    Subscription sub = new Subscription();
                    sub.IapID = jd["iap_bundle"].ToString();
                    subscriptions.Add(sub);
                }
            }
            
            return subscriptions;
        }

        /// <summary>
        /// Uses GetDownloads' field mapping for data.document. It returns null when the reply
        /// failed, or when data is missing, empty or has no document.
        /// </summary>
        public Download GetSingleDownload()
        {
            Download down = null;
            if (!Success)
                return null;

            if (_response["data"] == null)
                return null;

            if (_response["data"].Count() == 0 || _response["data"]["document"] == null)
                return null;
            
            JToken jd = _response["data"]["document"];
            
            down = new Download();
            down.ID = jd["pub_id"].ToString();
            down.IdDb = jd["id"].ToString();
            down.Titolo = jd["title"].ToString();
            down.Autore = jd["author"].ToString();
            down.DataPubblicazione = DateTime.Parse(jd["publish_date"].ToString());
            down.DataScadenza = jd["expire_date"].ToString() != "" ? DateTime.Parse(jd["expire_date"].ToString()) : DateTime.MinValue;
            down.FileName = jd["file_name"].ToString();
            down.RelativePath = jd["file_path"].ToString();
            down.Tipo = jd["file_type"].ToString();
            down.Dimensione = long.Parse(jd["file_size"].ToString());
            down.ImageUri = new Uri(RestService.GetAPiUrl("thumb", down.IdDb) + "?=" + down.ImageKey);
            down.Uri = new Uri(RestService.GetAPiUrl("download", down.IdDb));
            
            return down;
        }

        /// <summary>
        /// Compares the publish date with the local copy; returns only Download, NoUpdate or
        /// Update.
        /// </summary>
        private static DownloadStato GetDownloadStato(Download down)
        {
            string id = down.ID;
            string localUri = Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, down.RelativePath);

            if (down.Tipo == "pdf")
            {
                if (File.Exists(localUri))
                {
                    // A local file older than the publication means a newer server version;
                    // otherwise it is current.
                    if (down.DataPubblicazione > File.GetLastWriteTime(localUri))
                        return DownloadStato.Update;
                    else
                        return DownloadStato.NoUpdate;
                }
                else
                    return DownloadStato.Download;
            }
            else if (down.Tipo == "mb")
            {
                // mb content lives in a folder named ID plus ".mbp", beside the relative path.
                // With ID "42" and path "pubs/x.zip" that gives DocPath/pubs/42.mbp.
                id += ".mbp";
                localUri = Path.Combine(Path.GetDirectoryName(localUri), id);

                if (Directory.Exists(localUri))
                {
                    string indexFile = Path.Combine(localUri, "index.xml");
                    if (!File.Exists(indexFile))
                    {
                        down.Stato = DownloadStato.Download;
                    }
                    else
                    {
                        // The index root is mb_documento or mb_pubblicazione; its
                        // dataPubblicazione attribute plays the role of the pdf file time.
                        XDocument xdocIndex = XDocument.Load(indexFile);
                        XElement xeMb = xdocIndex.Element("mb_documento"); 
                        if (xeMb == null)
                            xeMb = xdocIndex.Element("mb_pubblicazione");

                        DateTime dt = XMLUtils.GetDateTimeValue(xeMb.Attribute("dataPubblicazione"));
                        if (down.DataPubblicazione > dt)
                            return DownloadStato.Update;
                        else
                            return DownloadStato.NoUpdate;
                    }
                }
                else
                    return DownloadStato.Download;
            }

            // Other file types, and an mb folder without index.xml, need download.
            return DownloadStato.Download;
        }

    }
}
