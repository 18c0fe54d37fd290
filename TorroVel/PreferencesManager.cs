/*
 * Keeps the app preferences in an XML file in the Personal folder and maps each element to a field
 * of a Preferences object. The Preferences getter creates that object on first access and calls
 * Load, which fills it once; missing elements keep the object's defaults. Save rebuilds the whole
 * file from the current values, but only after a load has been attempted. Read and write errors
 * are logged, not thrown, so a missing or damaged file leaves the defaults in place.
 */
using System;
using Android.Content;
using Android.Preferences;
using System.Xml;
using System.IO;
using System.Security.Cryptography;

namespace TorroVel
{
    public class PreferencesManager : IPreferencesManager
    {
        private const string OptionsFileName = "torroVel.Preferences.xml";
        /// <summary>
        /// Null until the Preferences getter first runs; Load and Save both dereference it.
        /// </summary>
        private Preferences _Preferences;
        /// <summary>
        /// Set by the first Load call, whether the read worked or not; it makes later Load calls
        /// no-ops and lets Save write.
        /// </summary>
        private bool _Initialized = false;

        public Preferences Preferences
        {
            get
            {
                // The object is created before Load runs, because Load fills _Preferences in
                // place. Calling Load directly before the getter hits a null _Preferences; the
                // exception is logged, the flag is already set, and the getter later yields
                // defaults only.
                if (_Preferences == null)
                {
                    _Preferences = new Preferences();
                    Load();
                }
                return _Preferences;
            }
        }

        protected PreferencesManager()
        {
        }

        public void Load()
        {
            if (_Initialized)
                return;
            // The flag is set before reading, so a failed read is never retried within this
            // instance.
            _Initialized = true;
            string optionsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            
            if (!Directory.Exists(optionsPath))
            {
                Directory.CreateDirectory(optionsPath);
            }

            optionsPath = Path.Combine(optionsPath, OptionsFileName);

            try
            {
                XmlDocument optionsXmlDoc = new XmlDocument();
                // Without a resolver the parser fetches no external DTDs or entities named in the
                // file.
                optionsXmlDoc.XmlResolver = null;
                optionsXmlDoc.Load(optionsPath);

                // Each value is read by XPath under the Preferences root: an element holding
                // "True" gives the string "True", and Convert.ToBoolean turns it into true. A
                // missing element gives null and leaves the field unchanged.
                object optVal = GetNodeValue(optionsXmlDoc, "/Preferences/PinEnabled", typeof(bool));
                if (optVal != null)
                    _Preferences.PinEnabled = Convert.ToBoolean(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/PinCode", typeof(string));
                if (optVal != null)
                    _Preferences.PinCode = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/DownloadEnabled", typeof(bool));
                if (optVal != null)
                    _Preferences.DownloadEnabled = Convert.ToBoolean(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/DownloadUsername", typeof(string));
                if (optVal != null)
                    _Preferences.DownloadUsername = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/DownloadPassword", typeof(string));
                if (optVal != null)
                    _Preferences.DownloadPassword = Convert.ToString(optVal);

                // The type passed is string, yet the value is converted to bool. A value Convert
                // cannot read, such as "yes", throws to the catch below, and every later field
                // keeps its default.
                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/AlreadyRun", typeof(string));
                if (optVal != null)
                    _Preferences.AlreadyRun = Convert.ToBoolean(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/ApkDownloaded", typeof(string));
                if (optVal != null)
                    _Preferences.ApkDownloaded = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/CartUserName", typeof(string));
                if (optVal != null)
                    _Preferences.CartUserName = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/CartUserId", typeof(string));
                if (optVal != null)
                    _Preferences.CartUserId = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/CartDestMail", typeof(string));
                if (optVal != null)
                    _Preferences.CartDestMail = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconEnabled", typeof(bool));
                if (optVal != null)
                    _Preferences.IbeaconEnabled = Convert.ToBoolean(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconUUID", typeof(string));
                if (optVal != null)
                    _Preferences.IbeaconUUID = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconProximity", typeof(string));
                // Convert.ToInt32 throws on non-numeric text, which ends the load at this field.
                if (optVal != null)
                    _Preferences.IbeaconProximity = Convert.ToInt32(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconDebug", typeof(bool));
                if (optVal != null)
                    _Preferences.IbeaconDebug = Convert.ToBoolean(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/EdicolaOrder", typeof(string));
                if (optVal != null)
                    _Preferences.EdicolaOrder = Convert.ToInt32(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/AppVersion", typeof(string));
                if (optVal != null)
                    _Preferences.AppVersion = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/DocImported", typeof(bool));
                if (optVal != null)
                    _Preferences.DocImported = Convert.ToBoolean(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/ApiToken", typeof(string));
                if (optVal != null)
                    _Preferences.ApiToken = Convert.ToString(optVal);

                optVal = GetNodeValue(optionsXmlDoc, "/Preferences/WelcomeNotify", typeof(string));
                if (optVal != null)
                    _Preferences.WelcomeNotify = Convert.ToBoolean(optVal);
            }
            catch (Exception ex)
            {
                // Errors, including a missing file on first run, are logged and the defaults stay
                // in place.
                Utils.WriteLog("Lettura preferenze", ex.Message);
            }
        }

        public void Save()
        {
            // Nothing is written until a load has been attempted, so defaults never overwrite a
            // file that has not been read yet.
            if (!_Initialized)
                return;
            string optionsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (!Directory.Exists(optionsPath))
            {
                Directory.CreateDirectory(optionsPath);
            }

            optionsPath = Path.Combine(optionsPath, OptionsFileName);

            // Booleans and integers are written with ToString, so "True"/"False" and digits read
            // back through Convert in Load. SecurityElement.Escape returns null for a null string,
            // which leaves that element empty.
            try
            {
                // Username, password, cart name and mail are wrapped in CDATA; the other strings
                // are escaped.
                string defValue = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<Preferences>" +
                    "   <PinEnabled>" + _Preferences.PinEnabled.ToString() + "</PinEnabled>" +
                    "   <PinCode>" + System.Security.SecurityElement.Escape(_Preferences.PinCode) + "</PinCode>" +
                    "   <DownloadEnabled>" + _Preferences.DownloadEnabled.ToString() + "</DownloadEnabled>" +
                    "   <DownloadUsername><![CDATA[" + _Preferences.DownloadUsername + "]]></DownloadUsername>" +
                    "   <DownloadPassword><![CDATA[" + _Preferences.DownloadPassword + "]]></DownloadPassword>" +
                    "   <AlreadyRun>" + _Preferences.AlreadyRun.ToString() + "</AlreadyRun>" +
                    "   <ApkDownloaded>" + System.Security.SecurityElement.Escape(_Preferences.ApkDownloaded) + "</ApkDownloaded>" +
                    "   <CartUserName><![CDATA[" + _Preferences.CartUserName + "]]></CartUserName>" +
                    "   <CartUserId>" + System.Security.SecurityElement.Escape(_Preferences.CartUserId) + "</CartUserId>" +
                    "   <CartDestMail><![CDATA[" + _Preferences.CartDestMail + "]]></CartDestMail>" +
                    "   <IbeaconEnabled>" + _Preferences.IbeaconEnabled.ToString() + "</IbeaconEnabled>" +
                    "   <IbeaconUUID>" + System.Security.SecurityElement.Escape(_Preferences.IbeaconUUID) + "</IbeaconUUID>" +
                    "   <IbeaconProximity>" + _Preferences.IbeaconProximity.ToString() + "</IbeaconProximity>" +
                    "   <IbeaconDebug>" + _Preferences.IbeaconDebug.ToString() + "</IbeaconDebug>" +
                    "   <EdicolaOrder>" + _Preferences.EdicolaOrder.ToString() + "</EdicolaOrder>" +
                    "   <AppVersion>" + System.Security.SecurityElement.Escape(_Preferences.AppVersion) + "</AppVersion>" +
                    "   <DocImported>" + _Preferences.DocImported.ToString() + "</DocImported>" +
                    "   <ApiToken>" + System.Security.SecurityElement.Escape(_Preferences.ApiToken) + "</ApiToken>" +
                    "   <WelcomeNotify>" + _Preferences.WelcomeNotify.ToString() + "</WelcomeNotify>" +
                    "</Preferences>";
                XmlDocument optionsXmlDoc = new XmlDocument();
                // The string is parsed before saving, so text that is not well-formed XML throws
                // here, is logged, and leaves the file on disk unchanged.
                optionsXmlDoc.LoadXml(defValue);
                optionsXmlDoc.Save(optionsPath);
            }
            catch (Exception ex)
            {
                Utils.WriteLog("Scrittura preferenze", ex.Message);
            }
        }

        /// <summary>
        /// Returns the node's InnerText, or null when the node is missing or the query throws. The
        /// type checks pick a branch, but every branch returns the same text, so an unparsable
        /// value still comes back and any failure happens in the caller's Convert.
        /// </summary>
        private string GetNodeValue(XmlDocument optionsXmlDoc, string nodePath, Type valType)
        {
            try
            {
                XmlNode node = optionsXmlDoc.SelectSingleNode(nodePath);
                if (node != null)
                {
                    string val = node.InnerText;
                    int i;
                    bool b;
                    if (valType == typeof(int) && int.TryParse(val, out i))
                        return val;
                    else if (valType == typeof(bool) && bool.TryParse(val, out b))
                        return val;
                    else
                        return node.InnerText;
                }
            }
            catch (Exception) { }
            // Reached when the node is absent or SelectSingleNode threw; callers take null to mean
            // "keep the current value".
            return null;
        }
    }
}
