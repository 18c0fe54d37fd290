/*
 * Static helpers that send device and account data to a remote API and work out whether a download
 * is already present on disk. Each request method builds a string-keyed form dictionary from the
 * current settings and preferences, both read through DataManager.Get. It sends the dictionary
 * through a new RestService to a named endpoint and wraps the raw result in a ServerApiResponse.
 * GetDeviceInfo supplies the shared base payload for login, device registration and download
 * registration. Credential and device fields are read again on every call, so changes to
 * preferences apply to the next request without any reset.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Web;

using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ICSharpCode.SharpZipLib.Zip;

using ICSharpCode.SharpZipLib.Checksum;


namespace TorroVel
{
	public class DownloadManager
	{
		private static string _CurrentDir;
		
		private static XDocument _XDocument;
		
		static DownloadManager()
		{
		}

		/// <summary>
		/// The DownloadUtenti setting is checked first and decides the rule. When it is set, both
		/// stored username and password must be non-empty. Otherwise, when DownloadPassword is set,
		/// only a non-empty password is needed. For example, username "" with password "x" counts
		/// as logged only in the second mode.
		/// </summary>
		public static bool IsLogged(){
			if(DataManager.Get<ISettingsManager>().Settings.DownloadUtenti)
			{
				if(DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername != ""
					&& DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword != "")
				{
					return true;
				}
			}
			else if(DataManager.Get<ISettingsManager>().Settings.DownloadPassword){
				if(DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword != "")
				{
					return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Runs getToken on the thread pool and blocks the caller until it completes. The token
		/// result is discarded here, and any exception from getToken is rethrown by WaitAll wrapped
		/// in an AggregateException.
		/// </summary>
		public static void RegisterToken()
		{
			RestService rs = new RestService ();
			var task = Task.Run(async () => {
				var result = await rs.getToken();
				return result;
			});

			Task.WaitAll(task);
		}

		public static async Task<ServerApiResponse> Login(string user, string password)
		{
			// The device payload already carries the stored username and password. Overwriting
			// them sends the credentials passed in, not the saved ones.
			var register = GetDeviceInfo ();
			register ["username"] = user;
			register ["password"] = password;
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("login", register);



			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		/// <summary>
		/// Sends only the email, with no device or stored credential fields.
		/// </summary>
		public static async Task<ServerApiResponse> ResetPassword(string email)
		{
			var rs = new RestService ();
			

			var values = new Dictionary<string, string>{
				{"email", email}
			};
			
			var apiResult = await rs.Call ("passwordReset", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		/// <summary>
		/// Same shape as ResetPassword; only the endpoint name differs.
		/// </summary>
		public static async Task<ServerApiResponse> DeleteAccount(string email)
		{
			var rs = new RestService ();
			

			var values = new Dictionary<string, string>{
				{"email", email}
			};
			
			var apiResult = await rs.Call ("deleteAccount", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		public static async Task<ServerApiResponse> RegisterDevice()
		{
			var values = GetDeviceInfo ();
			
			// In single-app mode welcome is always "False". Otherwise the preference is sent as
			// the bool's ToString form, "True" or "False".
			if(DataManager.Get<ISettingsManager>().Settings.SingolaApp)
				values["welcome"] = "False";
			else
				values["welcome"] = DataManager.Get<IPreferencesManager>().Preferences.WelcomeNotify.ToString();
			var rs = new RestService();

			
			var apiResult = await rs.Call ("registerDevice", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		public static async Task<ServerApiResponse> RegisterDownload(string fileID)
		{
			var values = GetDeviceInfo ();
			
			// The publication id is added on top of the full device payload.
			values ["publication"] = fileID;
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("registerDownload", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}   
		
		/// <summary>
		/// Builds its own payload instead of using GetDeviceInfo, so only credentials, device id,
		/// OS and receipt are sent. The OS enum is sent as its integer value.
		/// </summary>
		public static async Task<ServerApiResponse> ValidatePurchase(string receiptData)
		{
			var values =  new Dictionary<string, string>{
				{"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
				{"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
				{"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
				{"deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
				{"receiptData", receiptData}
			};
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("validatePurchase", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}

		/// <summary>
		/// Payload is identical to ValidatePurchase; only the endpoint differs.
		/// </summary>
		public static async Task<ServerApiResponse> ValidateAutorenew(string receiptData)
		{
			var values =  new Dictionary<string, string>{
				{"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
				{"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
				{"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
				{"deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
				{"receiptData", receiptData}
			};
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("validateAutorenew", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}

		public static async Task<ServerApiResponse> RegisterUSer(string email, string password)
		{
			// Registration sends only email and password, with no device data.
			var values = new Dictionary<string, string>{
				{"email", email},
				{"password", password}
			};
			
			
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("register", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		
		public static async Task<ServerApiResponse> GetDownloads(string dirId = "", List<string> uids = null)
		{
            // With downloads disabled, no request is made and the caller gets a response holding
            // only success = true.
            if (!DataManager.Get<IPreferencesManager>().Preferences.DownloadEnabled)
            {
                var result = new JObject();
                result["success"] = true;
                return new ServerApiResponse(result);
            }

			var values =  new Dictionary<string, string>{
				{"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
				{"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
				{"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
				{"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
				{"folder", dirId},
				{"deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
				{"deviceType", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()},
				{"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
				
			};
			
			// A null or empty list leaves the uid key out. Otherwise the ids go as one JSON array
			// string, e.g. ["a","b"] becomes "[\"a\",\"b\"]".
			if(uids != null && uids.Count > 0)
			{
				values ["uid"] = JsonConvert.SerializeObject(uids);
			}
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("publications", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		
		/// <summary>
		/// Uses the same publications endpoint as GetDownloads, with an empty folder plus a search
		/// term.
		/// </summary>
		public static async Task<ServerApiResponse> SearchDownloads(string search)
		{
            if (!DataManager.Get<IPreferencesManager>().Preferences.DownloadEnabled)
            {
                var result = new JObject();
                result["success"] = true;
                return new ServerApiResponse(result);
            }

			var values =  new Dictionary<string, string>{
				{"username", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername},
				{"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
				{"password", DataManager.Get<IPreferencesManager>().Preferences.DownloadPassword},
				{"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
				{"folder", ""},
				{"search", search},
				{"deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
				{"deviceType", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()},
				{"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
			};
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("publications", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		public static async Task<ServerApiResponse> TestNotify()
		{
			var values =  new Dictionary<string, string>{
				{"deviceMac", DataManager.Get<ISettingsManager>().Settings.DeviceUID},
				{"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
				
				
			};
			
			var rs = new RestService ();
			var apiResult = await rs.Call ("testNotify", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		/// <summary>
		/// The URL is assembled by RestService from a section, a key and the device language.
		/// </summary>
		public static string GetPrivacyLink ()
		{
			return RestService.GetAPiUrl ("privacy", "privacy_link", DataManager.Get<ISettingsManager> ().Settings.DeviceLanguage);
		}
		
		public static string GetTermsLink ()
		{
			return RestService.GetAPiUrl ("privacy", "terms_link", DataManager.Get<ISettingsManager> ().Settings.DeviceLanguage);
		}
		
		public static async Task<ServerApiResponse> GetSingleDownload()
		{
			var values =  new Dictionary<string, string>{
				{"appVersion", DataManager.Get<ISettingsManager>().Settings.InpubVersion},
				{"deviceOS", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceOS).ToString()},
				{"deviceType", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()},
				{"language", DataManager.Get<ISettingsManager>().Settings.DeviceLanguage}
			};

			// The first publication returned decides updateDate. When none exist, an empty
			// updateDate is sent.
			var pubblicazioni = PubblicazioniManager.GetPubblicazioni ("", 0, false);

			if(pubblicazioni.Count == 0)
				values.Add("updateDate", "");
			else
			{
				var pubblicazione = pubblicazioni.First ();

				// H is not zero-padded, so 9:05:00 is written "9:05:00" and 14:05:09 is written
				// "14:05:09".
				values.Add("updateDate", pubblicazione.DataModificaFile.ToString ("yyyy-MM-dd H:mm:ss"));
			}

			
			var rs = new RestService ();
			var apiResult = await rs.Call ("singlePublication", values);
			
			var serverResponse = new ServerApiResponse (apiResult);
			
			return serverResponse;
		}
		
		private static Dictionary<string, string> GetDeviceInfo()
		{
			// Booleans are sent as "True" or "False" and enums as their integer values. A new
			// dictionary is returned each call, so callers can add or overwrite keys freely.
			var deviceInfo = new Dictionary<string, string>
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
				{"deviceType", ((int)DataManager.Get<ISettingsManager>().Settings.DeviceType).ToString()}
			};
			
			return deviceInfo;
		}

		/// <summary>
		/// The path is built from DocPath plus the download's relative path, and the result depends
		/// on Tipo. For "pdf", a missing file gives Download. Otherwise the server publication date
		/// is compared with the file's last write time: a strictly newer server date gives Update,
		/// and an equal or older one gives NoUpdate. Any Tipo other than "pdf" or "mb" always gives
		/// Download.
		/// </summary>
		private static DownloadStato GetDownloadStato(Download down)
		{
			string fileId = down.ID;

			string path = Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, down.RelativePath);

			if(down.Tipo == "pdf")
			{
				if(File.Exists(path))
				{

					var dataInternet = down.DataPubblicazione;
					var dataLocale = File.GetLastWriteTime(path);


					if(dataInternet > dataLocale)
					{
						return DownloadStato.Update;
					}
					else
					{
						return DownloadStato.NoUpdate;
					}
				}
				else
				{
					return DownloadStato.Download;
				}
			}
			else if(down.Tipo == "mb"){
                    // For "mb", the file name of the path is swapped for a directory named ID +
                    // ".mbp" in the same folder. For example, relative path "docs/x" and ID "42"
                    // give DocPath/docs/42.mbp.
                    fileId = fileId + ".mbp";

                    path = Path.Combine(Path.GetDirectoryName(path), fileId);
					if(Directory.Exists(path)){

					string fileXml = Path.Combine(path, "index.xml");
					if(!File.Exists(fileXml))
					{
						// This is the only branch that also writes the state onto the download
						// object; the others just return it.
						down.Stato = DownloadStato.Download;
						return DownloadStato.Download;
					}
					else
					{
						var index = XDocument.Load(fileXml);
						
						// The root element is looked up as mb_documento first, then
						// mb_pubblicazione. Its dataPubblicazione attribute is compared the same
						// way as the pdf file date.
						var rootNode = index.Element("mb_documento");
						if(rootNode == null)
							rootNode = index.Element("mb_pubblicazione");
						DateTime dataIndex = rootNode.Attribute("dataPubblicazione").GetDateTimeValue();
						DateTime dataInternet = down.DataPubblicazione;
						
						
						
						if(dataInternet > dataIndex)
						{
							return DownloadStato.Update;
						}
						else
						{
							return DownloadStato.NoUpdate;
						}
					}

				}
				else
				{
					return DownloadStato.Download;
				}

			}
			else
			{
				return DownloadStato.Download;
			}
		}
	}
	
	
	
	/// <summary>
	/// Plain data holder for a login outcome: success flag, error id, ErrBloccante flag and
	/// message.
	/// </summary>
	public class LoginResult
	{
		public bool Success;
		public int ErrId;
		public bool ErrBloccante;
		public string Message;
	}
	
	/// <summary>
	/// Plain data holder for a version check: success, minimum version string and link.
	/// </summary>
	public class AppVersionResult
	{
		public bool Success;
		public string MinVersion;
		public string Link;
	}
	
	
	public class DownloadDataResult
	{
		public bool Success = false;
		public string Error = "";
		public List<Download> Documents;
		public List<DownDir> Folders;
		public Dictionary<string, string> Data;

		/// <summary>
		/// All three collections are created here, so a new result never has null lists or data.
		/// Success starts false and Error starts empty.
		/// </summary>
		public DownloadDataResult()
		{
			Documents = new List<Download>();
			Folders = new List<DownDir>();
			Data = new Dictionary<string, string>();
		}
	}	
}
