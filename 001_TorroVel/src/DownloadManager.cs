/*
 * Groups the app's server requests. Most methods build a string dictionary from the settings and
 * preferences that DataManager holds, send it under an action name through a new RestService, and
 * wrap the JSON reply in a ServerApiResponse. GetDeviceInfo supplies the shared device, app and
 * account fields; login, device registration and download registration start from it and then add
 * or overwrite keys. GetDownloads and SearchDownloads answer locally, without a request, when
 * downloads are disabled. GetDownloadStato compares a download's date with the local copy to
 * choose between downloading, updating or leaving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TorroVel
{
public class LoginResult
{
	public bool Success;
	public int ErrId;
	public bool ErrBloccante;
	public string Message;
}

public class AppVersionResult
{
	public bool Success;

	public string MinVersion;

	public string Link;
}

/// <summary>
/// Error starts empty and the lists and dictionary start allocated, so code filling this result can
/// add to them without null checks.
/// </summary>
public class DownloadDataResult
{
    public bool Success;
    public string Error = "";
    public List<Download> Documents = new List<Download>();
    public List<DownDir> Folders = new List<DownDir>();
    public Dictionary<string, string> Data = new Dictionary<string, string>();
}

    public class Subscription
    {
        public  string Nome;

        public string IapID;

        public string Prezzo;

        public string Descrizione;
    }

    public class DownloadManager
    {
        static private string _CurrentDir;
        static private XDocument _XDocument;

        /// <summary>
        /// Reports whether the stored credentials are enough to count as logged in. Which fields
        /// are required depends on the DownloadUtenti setting.
        /// </summary>
        static public bool IsLogged()
        {
            bool log = false;
            // With per-user downloads, both username and password must be non-empty. Otherwise
            // only a password is needed, and only when the DownloadPassword setting is on. With
            // both settings off the result stays false.
            if (DataManager.Get<ISettingsManager>().Settings.DownloadUtenti)
            {
                if (DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername != "" && DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword != "")
                    log = true;
            }
            else
            {
                if (DataManager.Get<ISettingsManager>().Settings.DownloadPassword && DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword != "")
                    log = true;
            }
            return log;
        }

        /// <summary>
        /// Blocks the caller until getToken completes. Task.Run moves the async call off the
        /// caller's context, so waiting here does not need that context to resume the continuation.
        /// Task.WaitAll rethrows a failure as an AggregateException.
        /// </summary>
        static public void RegisterToken()
        {
            RestService service = new RestService();
            Task.WaitAll(Task.Run(async() => await service.getToken()));
        }

        static public async Task<ServerApiResponse> Login(string user, string password)
        {
            Dictionary<string, string> data = GetDeviceInfo();
            // The typed credentials overwrite the username and password that GetDeviceInfo copied
            // from preferences, so the request carries what was passed in.
            data["username"] = user;
            data["password"] = password;
            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("login", data));
        }

        /// <summary>
        /// Sends only the email, with no device or credential fields. DeleteAccount below follows
        /// the same shape under the deleteAccount action.
        /// </summary>
        static public async Task<ServerApiResponse> ResetPassword(string email)
        {
            RestService webService = new RestService();
            var data = new Dictionary<string, string>
            {
                {"email", email}
            };
            return new ServerApiResponse(await webService.Call("passwordReset", data));
        }

        static public async Task<ServerApiResponse> DeleteAccount(string email)
        {
            RestService webService = new RestService();
            var data = new Dictionary<string, string>
            {
                {"email", email}
            };
            return new ServerApiResponse(await webService.Call("deleteAccount", data));
        }

        static public async Task<ServerApiResponse> RegisterDevice()
        {
            Dictionary<string, string> data = GetDeviceInfo();

            // In single-app mode the welcome flag is always sent as "False". Otherwise it carries
            // the ToString text of the WelcomeNotify preference.
            if (DataManager.Get<ISettingsManager>().Settings.SingolaApp)
            {
                data["welcome"] = "False";
            }
            else
            {
                data["welcome"] = DataManager.Get<IPreferencesManager>().Preferences.WelcomeNotify.ToString();
            }

            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("registerDevice", data));
        }

        static public async Task<ServerApiResponse> RegisterDownload(string fileID)
        {
            Dictionary<string, string> data = GetDeviceInfo();

            // Adds the file ID as the publication field on top of the full device info.
            data["publication"] = fileID;

            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("registerDownload", data));

        }

        /// <summary>
        /// Sends the receipt together with the stored credentials and the device UID and OS, not
        /// the full device info. ValidateAutorenew below sends the same fields under
        /// validateAutorenew.
        /// </summary>
        static public async Task<ServerApiResponse> ValidatePurchase(string receiptData)
        {
            var data = new Dictionary<string, string>
            {
                { "username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername },
                { "password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword },
                { "deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID },
                { "deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString() },
                { "receiptData", receiptData }
            };

            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("validatePurchase", data));
        }

        static public async Task<ServerApiResponse> ValidateAutorenew(string receiptData)
        {
            var data = new Dictionary<string, string>
            {
                { "username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername },
                { "password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword },
                { "deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID },
                { "deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString() },
                { "receiptData", receiptData }
            };

            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("validateAutorenew", data));
        }

        /// <summary>
        /// Creates an account from the email and password alone, with no device fields.
        /// </summary>
        static public async Task<ServerApiResponse> RegisterUSer(string email, string password)
        {
            var data = new Dictionary<string, string>
            {
                { "email", email },
                { "password", password },
            };
            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("register", data));
        }

        static public async Task<ServerApiResponse> GetDownloads(string dirId = "", List<string> uids = null)
        {
            // When downloads are disabled in preferences, no request is made. The caller gets a
            // response built from a JSON object that holds only success true.
            if (!DataManager.Get<IPreferencesManager>().Preferences.DownloadEnabled)
            {
                return new ServerApiResponse(new JObject(){{"success", true}});
            }

            var data = new Dictionary<string, string>
            {
            {"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
                {"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
                {"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
                {"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
                {"folder", dirId},
                {"deviceOS", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
                {"deviceType", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()},
                {"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
            };
            // uids is added only when it has entries, serialized as a JSON array string such as
            // ["a","b"]. A null or empty list leaves the field out.
            if (uids != null && uids.Count > 0)
            {
                data["uid"] = JsonConvert.SerializeObject(uids);
            }
            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("publications", data));
        }

        /// <summary>
        /// Uses the same publications action and the same disabled-downloads shortcut as
        /// GetDownloads. Here the folder is forced to empty and a search field is added.
        /// </summary>
        static public async Task<ServerApiResponse> SearchDownloads(string search)
        {
            if (!DataManager.Get<IPreferencesManager>().Preferences.DownloadEnabled)
            {
                return new ServerApiResponse(new JObject() { { "success", true } });
            }
            var data = new Dictionary<string, string>
            {
                {"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
                {"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
                {"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
                {"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
                {"folder", ""},
                {"search", search},
                {"deviceOS", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
                {"deviceType", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()},
                {"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
            };
            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("publications", data));
        }

        /// <summary>
        /// Calls testNotify with only the device UID and language.
        /// </summary>
        static public async Task<ServerApiResponse> TestNotify()
        {

            var data = new Dictionary<string, string>
            {
                {"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
                {"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
            };


            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("testNotify", data));
        }

        /// <summary>
        /// Returns, without awaiting anything, the string RestService.GetAPiUrl gives for the
        /// privacy_link key and the device language. GetTermsLink does the same for terms_link.
        /// </summary>
        static public string GetPrivacyLink()
        {
            return RestService.GetAPiUrl("privacy", "privacy_link", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage);
        }

        static public string GetTermsLink()
        {
            return RestService.GetAPiUrl("privacy", "terms_link", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage);
        }

        static public async Task<ServerApiResponse> GetSingleDownload()
        {
            // Unlike the other listing calls, no username or password is sent here.
            var data = new Dictionary<string, string>
            {
                {"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
                {"deviceOS", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
                {"deviceType", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()},
                {"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
            };
            // When local publications exist, the modification date of the first one in the
            // returned list is sent as updateDate. It uses the "yyyy-MM-dd H:mm:ss" pattern, where
            // H is the 0 to 23 hour without padding. With no local publication, updateDate is an
            // empty string.
            List<Pubblicazione> pubs = PubblicazioniManager.GetPubblicazioni("", 0, false);
            if (pubs.Count == 0)
                data.Add("updateDate", "");
            else
            {
                Pubblicazione pub = pubs.First();
                data.Add("updateDate", pub.DataModificaFile.ToString("yyyy-MM-dd H:mm:ss"));
            }

            RestService webService = new RestService();
            return new ServerApiResponse(await webService.Call("singlePublication", data));
        }


        /// <summary>
        /// Builds a new dictionary on each call, read fresh from settings and preferences. Callers
        /// can therefore add or overwrite keys such as username without affecting later calls.
        /// </summary>
        static private Dictionary<string, string> GetDeviceInfo()
        {
            return new Dictionary<string, string>
            {
                {"alreadyRun", DataManager.Get<IPreferencesManager>().Preferences.AlreadyRun.ToString()},
                {"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
                {"deviceName", DataManager.Get<ISettingsManager>().Settings.DeviceName},
                {"deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
                {"deviceOSVersion", DataManager.Get<ISettingsManager>().Settings.DeviceOsVersion},
                {"deviceModel", DataManager.Get<ISettingsManager>().Settings.DeviceModel},
                {"deviceToken", DataManager.Get<ISettingsManager>().Settings.DeviceToken},
                {"appName", DataManager.Get<ISettingsManager>().Settings.DeviceAppName},
                {"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
                {"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
                {"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
                {"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage},
                {"notify", DataManager.Get<ISettingsManager>().Settings.NotificationsEnabled.ToString()},
                {"app", DataManager.Get<ISettingsManager>().Settings.AppId},
                {"deviceType", ((int) DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()}
            };
        }

        /// <summary>
        /// Chooses the state of a server entry by its Tipo. For pdf, the server date is compared
        /// with the local file's last write time. For mb, the date comes from the dataPubblicazione
        /// attribute of the root of index.xml inside a folder. Any other Tipo counts as Download.
        /// </summary>
        static private DownloadStato GetDownloadStato(Download down)
        {
            string localUID = down.ID;
            string localDocPath = Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, down.RelativePath);
            if (down.Tipo == "pdf")
            {
                if (File.Exists(localDocPath))
                {
                    DateTime localFileDate = File.GetLastWriteTime(localDocPath);
                    // Only a strictly later server date gives Update; a local copy of equal or
                    // later date gives NoUpdate.
                    if (down.DataPubblicazione > localFileDate)
                        return DownloadStato.Update;
                    else
                        return DownloadStato.NoUpdate;
                }
                else
                    return DownloadStato.Download;
            }
            else if (down.Tipo == "mb")
            {
                localUID += ".mbp";
                // The folder name replaces the file part of RelativePath. RelativePath a/b with ID
                // 42 gives DocPath/a/42.mbp.
                localDocPath = Path.Combine(Path.GetDirectoryName(localDocPath), localUID);
                if (Directory.Exists(localDocPath))
                {
                    string xFile = Path.Combine(localDocPath, "index.xml");
                    if (!File.Exists(xFile))
                    {
                        // A folder without index.xml sets Stato on the passed object and then
                        // falls through to the final return, which gives Download.
                        down.Stato = DownloadStato.Download;
                    }
                    else
                    {
                        XDocument xDoc = XDocument.Load(xFile);
                        // The root is looked up as mb_documento first, then as mb_pubblicazione.
                        XElement node = xDoc.Element("mb_documento");
                        if (node == null)
                            node = xDoc.Element("mb_pubblicazione");

                        DateTime localFileDate = XMLUtils.GetDateTimeValue(node.Attribute("dataPubblicazione"));
                        if (down.DataPubblicazione > localFileDate)
                            return DownloadStato.Update;
                        else
                            return DownloadStato.NoUpdate;
                    }
                }
                else
                    return DownloadStato.Download;
            }

            // Reached when Tipo is neither pdf nor mb, or when an mb folder lacks index.xml.
            return DownloadStato.Download;
        }

    }

}
