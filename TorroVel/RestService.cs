/*
 * Client for the app's REST backend: it builds endpoint URLs from the configured download URL and
 * app id, fetches OAuth client-credentials tokens, and posts form-encoded requests. Call sends
 * through GetResponse, which attaches the stored bearer token. On a 401, Call runs getToken to
 * save a fresh token into preferences, then resends, so the token in preferences is the state
 * these methods share. Call reports failures as a JObject with success false and an error code
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TorroVel
{
	public class RestService : IRestService {
		public RestService ()
		{
		}


		/// <summary>
		/// Example: action "news", param "5", lang "it" gives DownloadUrl + "api/client/" + AppId +
		/// "/news/it/5"; an empty lang or param is omitted.
		/// </summary>
		public static string GetAPiUrl(string action, string param, string lang = "")
		{
			string url = DataManager.Get<ISettingsManager>().Settings.DownloadUrl + "api/client/" +
				DataManager.Get<ISettingsManager>().Settings.AppId + "/" + action;

			if (lang != "")
			{
				url = url + "/" + lang;
			}

			if (param != "")
			{
				url = url + "/" + param;
			}

			return url;
		}


		/// <summary>
		/// Posts client_id and client_secret to oauth/token, then stores the returned access_token
		/// in preferences and saves them; returns false on a non-success status or any exception.
		/// </summary>
		public async System.Threading.Tasks.Task<bool>  getToken()
		{
			try
			{
				using var client = new HttpClient();


				string tokenUrl = DataManager.Get<ISettingsManager>().Settings.DownloadUrl + "oauth/token";

				Dictionary<string, string> values = new Dictionary<string, string> {
				   { "grant_type", "client_credentials" },
					{ "client_id",  DataManager.Get<ISettingsManager>().Settings.ApiClientId},
					{ "client_secret",  DataManager.Get<ISettingsManager>().Settings.ApiClientSecret},
				};

				var encodedContent = new  FormUrlEncodedContent(values);

				var response = await client.PostAsync(tokenUrl, encodedContent);
				if (response.IsSuccessStatusCode) {


					string rawResponse = await response.Content.ReadAsStringAsync();

					JObject jsonObj = JObject.Parse(rawResponse);
				
					// A response without access_token throws here and is reported as false by the
					// catch below.
					DataManager.Get<IPreferencesManager>().Preferences.ApiToken = jsonObj["access_token"].ToString();
					DataManager.Get<IPreferencesManager>().Save();

					return true;
				}

				return false;
			}
			catch (Exception ex) {
                Utils.WriteLog("getToken", ex.Message);
                return false;
			}
		}


		/// <summary>
		/// Genera la chiamata ai rest-serv
		/// </summary>
		public async System.Threading.Tasks.Task<JObject> Call(string action, Dictionary<string, string> parameters = null)
		{
            try
            {
                string apiAddress = DataManager.Get<ISettingsManager>().Settings.DownloadUrl + "api/client/" +
                     DataManager.Get<ISettingsManager>().Settings.AppId + "/" + action;

                var encodedContent = new FormUrlEncodedContent(parameters ?? new Dictionary<string, string>());

                var response = await GetResponse(apiAddress, encodedContent);

                int nTentativi = 0;
                // At most three rounds of refreshing the token and resending; if the reply is
                // still 401 after that, its body is parsed as is.
                while (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && nTentativi < 3)
                {
                    //getting the new access token
                    bool ret = await this.getToken();
                    if (ret)
                    {
                        response = await GetResponse(apiAddress, encodedContent);
                    }
                    else {
                        // A failed token refresh ends the call at once with server_error instead
                        // of resending.
                        JObject jobj = new JObject();
                        jobj["success"] = false;
                        jobj["error"] = "server_error";

                        return jobj;
                    }

                    nTentativi++;
                }

                var rawResponse = await response.Content.ReadAsStringAsync();

                return JObject.Parse(rawResponse);

            }
            catch (HttpRequestException ex)
            {
                Utils.WriteLog("Call", ex.Message);
                JObject jobj = new JObject();
                jobj["success"] = false;
                jobj["error"] = "server_error";
                if (ex.InnerException != null && ex.InnerException is System.Net.WebException)
                {
                    System.Net.WebException webExcep = (System.Net.WebException)ex.InnerException;
                    if (webExcep.Status == System.Net.WebExceptionStatus.ConnectFailure)
                    {
                        jobj["error"] = "server_not_reachable";
                    }
                }
                // Either connection-failure signal sets server_not_reachable; any other request
                // failure keeps server_error.
                if (ex.HttpRequestError == HttpRequestError.ConnectionError)
                    jobj["error"] = "server_not_reachable";
                return jobj;
            
            }
            catch (Exception ex) {
                Utils.WriteLog("Call", ex.Message);
				JObject ret = new JObject();
				ret["success"] = false;
				ret["error"] = "server_error";
                return ret;
			}
		}

		/// <summary>
		/// Method to actually get data from the API
		/// </summary>
		/// <returns>The response.</returns>
		/// <param name="url">URL.</param>
		async System.Threading.Tasks.Task<HttpResponseMessage> GetResponse(string url, FormUrlEncodedContent data)
		{     

			bool error = false;
			using var client = new HttpClient();
			client.DefaultRequestHeaders.Add("Accept", "application/json");
			// The token is read on every call, so the resend after getToken carries the new token.
			client.DefaultRequestHeaders.Add("Authorization", "Bearer " + DataManager.Get<IPreferencesManager>().Preferences.ApiToken);

            int nTentativi = 0;
            HttpResponseMessage response;

            // Up to three attempts when the request throws; the third failure is thrown to Call.
            do
            {
                nTentativi++;


                try
                {
                    response = await client.PostAsync(url, data);
                    error = false;
                }
                catch (Exception)
                {
                    error = true;
                    // The third failed attempt is rethrown, and Call maps it through its
                    // HttpRequestException handler.
                    if (nTentativi >= 3)
                        throw;
                    response = new HttpResponseMessage();
                    response.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                }

            } while (error && nTentativi<3);

			return response;
		}
	}
}
