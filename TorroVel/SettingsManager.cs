/*
 * Supplies the application's settings object. The object is created empty and then filled once
 * from XML returned by a delegate that the host sets through AndroidGetSettings. Load reads each
 * known element under /Settings, copies it into the matching property when present, and converts
 * it to bool, string or int, with GetNodeValue doing the node lookup. Only the first call to Load
 * reads anything, whether it is called directly or through the Settings getter, so the delegate
 * must be assigned before then.
 */
using System;
using System.Xml;

namespace TorroVel
{
    public class SettingsManager : ISettingsManager
    {
        private const string SettingsFilePath = "Settings.xml";

        private Settings _Settings;
        /// <summary>
        /// Creates the settings object and loads it on first access. Later reads return the same
        /// instance.
        /// </summary>
        public Settings Settings
        {
            get
            {
                if (_Settings == null)
                {
                    _Settings = new Settings();
                    Load();
                }
                return _Settings;
            }
        }

        /// <summary>
        /// Set at the start of the first Load, before anything is read, so a load that fails is not
        /// retried.
        /// </summary>
        private bool _Initialized;

        /// <summary>
        /// Called with an empty string. Its result must be well-formed XML with a Settings root, or
        /// none of the values below are applied.
        /// </summary>
        private Func<string, string> _AndroidGetSettings;
        public Func<string, string> AndroidGetSettings
        {
            set => _AndroidGetSettings = value;
        }

        /// <summary>
        /// Protected, so only a derived class can create an instance.
        /// </summary>
        protected SettingsManager()
        {
        }

        public void Load()
        {
            // Returns at once on every call after the first, so a delegate assigned later is never
            // used.
            if (_Initialized) { return; }
            _Initialized = true;

            // Reached only when Load is called before the getter. The nested Load returns at once
            // because the flag is already set, so this step just creates the empty settings
            // object.
            if (_Settings == null)
            {
                _Settings = new Settings();
                Load();
            }

            try
            {
                var xmlDoc = new XmlDocument();
                // Without a delegate the document stays empty, every lookup below returns null,
                // and all settings keep their defaults.
                if (_AndroidGetSettings != null)
                {
                    var xmlString = _AndroidGetSettings("");
                    xmlDoc.LoadXml(xmlString);
                }

                // Each block below follows the same pattern: a null value means the element is
                // absent and the property is left untouched. Convert.ToBoolean accepts true or
                // false in any letter case. Other text throws, and the catch ends loading there,
                // keeping the values already set.
                var val = GetNodeValue(xmlDoc, "/Settings/ToolbarVisible", typeof(bool));
                if (val != null)
                {
                    _Settings.ToolbarVisible = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/BottombarVisible", typeof(bool));
                if (val != null)
                {
                    _Settings.BottombarVisible = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/SwipeEnabled", typeof(bool));
                if (val != null)
                {
                    _Settings.SwipeEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/RotationEnabled", typeof(bool));
                if (val != null)
                {
                    _Settings.RotationEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/ReadPdf", typeof(bool));
                if (val != null)
                {
                    _Settings.ReadPdf = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/BookPage", typeof(bool));
                if (val != null)
                {
                    _Settings.BookPage = Convert.ToBoolean(val);
                }

                // String values are the node's text, so an empty element yields an empty string
                // rather than null and overwrites the default.
                val = GetNodeValue(xmlDoc, "/Settings/DownloadUrl", typeof(string));
                if (val != null)
                {
                    _Settings.DownloadUrl = Convert.ToString(val);
                }


                // Element names need not match property names. Notifications fills
                // NotificationsEnabled, and later Singola, Carrello and DownPasswd fill
                // SingolaApp, CartEnabled and DownloadPassword.
                val = GetNodeValue(xmlDoc, "/Settings/Notifications", typeof(bool));
                if (val != null)
                {
                    _Settings.NotificationsEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/Singola", typeof(bool));
                if (val != null)
                {
                    _Settings.SingolaApp = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/Edicola", typeof(bool));
                if (val != null)
                {
                    _Settings.EdicolaEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/Download", typeof(bool));
                if (val != null)
                {
                    _Settings.DownloadEnabled = Convert.ToBoolean(val);
                }

                // The path /Settings/Settings addresses a Settings child nested under the Settings
                // root. That child sets SettingsEnabled.
                val = GetNodeValue(xmlDoc, "/Settings/Settings", typeof(bool));
                if (val != null)
                {
                    _Settings.SettingsEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/Carrello", typeof(bool));
                if (val != null)
                {
                    _Settings.CartEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/Ibeacon", typeof(bool));
                if (val != null)
                {
                    _Settings.Ibeacon = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/DownPasswd", typeof(bool));
                if (val != null)
                {
                    _Settings.DownloadPassword = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/DownUtenti", typeof(bool));
                if (val != null)
                {
                    _Settings.DownloadUtenti = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/Credits", typeof(string));
                if (val != null)
                {
                    _Settings.Credits = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/PublicKey", typeof(string));
                if (val != null)
                {
                    _Settings.PublicKey = Convert.ToString(val);
                }

                // The NorraniaVersion element feeds the InpubVersion property.
                val = GetNodeValue(xmlDoc, "/Settings/NorraniaVersion", typeof(string));
                if (val != null)
                {
                    _Settings.InpubVersion = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/ShareDir", typeof(bool));
                if (val != null)
                {
                    _Settings.ShareDir = Convert.ToBoolean(val);
                }

                // Although fetched with the bool type, this value is stored as text. GetNodeValue
                // returns the text whether or not it parses as a bool, so a colour string comes
                // through unchanged.
                val = GetNodeValue(xmlDoc, "/Settings/NavigationBarColor", typeof(bool));
                if (val != null)
                {
                    _Settings.NavigationBarColor = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/TintColor", typeof(string));
                if (val != null)
                {
                    _Settings.TintColor = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/AppId", typeof(string));
                if (val != null)
                {
                    _Settings.AppId = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/IbeaconUUID", typeof(string));
                if (val != null)
                {
                    _Settings.IbeaconUUID = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/PinEnabled", typeof(bool));
                if (val != null)
                {
                    _Settings.PinEnabled = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/PasswordReset", typeof(bool));
                if (val != null)
                {
                    _Settings.PasswordReset = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/EdicolaSearch", typeof(bool));
                if (val != null)
                {
                    _Settings.EdicolaSearch = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/ButtonColor", typeof(string));
                if (val != null)
                {
                    _Settings.ButtonColor = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/StatusBarLight", typeof(bool));
                if (val != null)
                {
                    _Settings.StatusBarLight = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/AnalyticsID", typeof(string));
                if (val != null)
                {
                    _Settings.AnalyticsID = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/InAppPurchase", typeof(bool));
                if (val != null)
                {
                    _Settings.InAppPurchase = Convert.ToBoolean(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/MenuFondoColor", typeof(string));
                if (val != null)
                {
                    _Settings.MenuFondoColor = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/MenuTextColor", typeof(string));
                if (val != null)
                {
                    _Settings.MenuTextColor = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/MenuSelColor", typeof(string));
                if (val != null)
                {
                    _Settings.MenuSelColor = Convert.ToString(val);
                }

                // The text must be a whole number within Int32 range. Otherwise Convert.ToInt32
                // throws, and the settings after this one are not read.
                val = GetNodeValue(xmlDoc, "/Settings/EdicolaOrder", typeof(string));
                if (val != null)
                {
                    _Settings.EdicolaOrder = Convert.ToInt32(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/ApiClientId", typeof(string));
                if (val != null)
                {
                    _Settings.ApiClientId = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/ApiClientSecret", typeof(string));
                if (val != null)
                {
                    _Settings.ApiClientSecret = Convert.ToString(val);
                }

                val = GetNodeValue(xmlDoc, "/Settings/DownloadAsHome", typeof(bool));
                if (val != null)
                {
                    _Settings.DownloadAsHome = Convert.ToBoolean(val);
                }
            }
            catch (Exception ex)
            {
                // Logs only the message. The settings object stays partly or wholly at its
                // defaults.
                Utils.WriteLog("Errore lettura configurazione", ex.Message);
            }
        }

        /// <summary>
        /// Returns the inner text of the first node matching an XPath, or null when no node matches
        /// or the lookup throws. For int and bool the text is test-parsed, but it is returned
        /// either way, so callers still receive text that does not parse.
        /// </summary>
        private string GetNodeValue(XmlDocument optionsXmlDoc, string nodePath, Type valType)
        {
            try
            {
                // SelectSingleNode throws XPathException on an invalid path, and the empty catch
                // below turns that into null.
                var node = optionsXmlDoc.SelectSingleNode(nodePath);
                if (node != null)
                {
                    var sVal = node.InnerText;
                    if (valType == typeof(int))
                    {
                        int v;
                        if (int.TryParse(sVal, out v))
                        {
                            return sVal;
                        }
                    }
                    else if (valType == typeof(bool))
                    {
                        bool v;
                        if (bool.TryParse(sVal, out v))
                        {
                            return sVal;
                        }
                    }
                    // Reached both for string requests and for int or bool text that fails to
                    // parse.
                    return node.InnerText;
                }
            }
            catch (Exception) { }

            return null;
        }

    }
}
