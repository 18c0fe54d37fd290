/*
 * Reads and writes the application's preferences as one XML file, torroVel.Preferences.xml, in the
 * user's documents folder. The Preferences property creates an empty Preferences object on first
 * access and calls Load, which fills it from the file key by key. Save rebuilds the whole file
 * from the current values. Load and Save share the _Initialized flag: Load runs at most once, and
 * Save writes nothing until Load has run.
 */
namespace TorroVel
{
  using System;
  using System.IO;
  using System.Xml;

  public class PreferencesManager: IPreferencesManager    
  {
    const string OptionsFileName = "torroVel.Preferences.xml";

    private Preferences _Preferences;
    public Preferences Preferences
    {
      get
      {
        // The object must exist before Load runs, because Load assigns straight into _Preferences
        // fields.
        if (_Preferences == null)
        {
          _Preferences = new Preferences();
          Load();
        }
        return _Preferences;
      }
    }
   
    /// <summary>
    /// Set by the first Load call, even one that fails. It keeps Load from running twice and lets
    /// Save run.
    /// </summary>
    private bool _Initialized;

    /// <summary>
    /// Protected, so only a derived type can call this constructor.
    /// </summary>
    protected PreferencesManager()
    {
    }

    /// <summary>
    /// Lettura delle preferenze dal file
    /// </summary>
    public void Load()
    {
      // The flag is set before reading, so a missing or unreadable file still counts as loaded and
      // is not retried. The defaults stay in place and the next Save writes a new file.
      if (_Initialized)
        return;
      _Initialized = true;

      var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library");
      dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
      if (!Directory.Exists(dir))
        Directory.CreateDirectory(dir);

      var optionsFilePath = Path.Combine(dir, OptionsFileName);

      XmlDocument optionsXmlDoc;
      // Any exception here, for instance the file not existing on first run, is logged and ends
      // reading. Keys read before the failure keep their file values, and the rest keep their
      // defaults.
      try
      {
        optionsXmlDoc = new XmlDocument();
        optionsXmlDoc.Load(optionsFilePath);

        // GetNodeValue returns null for a missing element, so each key is applied only when
        // present. Its text is not filtered by type, so an element holding "yes" reaches
        // Convert.ToBoolean and throws into the catch below.
        object value = GetNodeValue(optionsXmlDoc, "/Preferences/PinEnabled", typeof(bool));
        if (value != null)
          _Preferences.PinEnabled = Convert.ToBoolean(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/PinCode", typeof(string));
        if (value != null)
          _Preferences.PinCode = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/DownloadEnabled", typeof(bool));
        if (value != null)
          _Preferences.DownloadEnabled = Convert.ToBoolean(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/DownloadUsername", typeof(string));
        if (value != null)
          _Preferences.DownloadUsername = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/DownloadPassword", typeof(string));
        if (value != null)
          _Preferences.DownloadPassword = Convert.ToString(value);

        // Read as a string and converted afterwards. Convert.ToBoolean accepts the "True"/"False"
        // text that Save writes.
        value = GetNodeValue(optionsXmlDoc, "/Preferences/AlreadyRun", typeof(string));
        if (value != null)
          _Preferences.AlreadyRun = Convert.ToBoolean(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/ApkDownloaded", typeof(string));
        if (value != null)
          _Preferences.ApkDownloaded = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/CartUserName", typeof(string));
        if (value != null)
          _Preferences.CartUserName = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/CartUserId", typeof(string));
        if (value != null)
          _Preferences.CartUserId = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/CartDestMail", typeof(string));
        if (value != null)
          _Preferences.CartDestMail = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconEnabled", typeof(bool));
        if (value != null)
          _Preferences.IbeaconEnabled = Convert.ToBoolean(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconUUID", typeof(string));
        if (value != null)
          _Preferences.IbeaconUUID = Convert.ToString(value);

        // Stored as text and converted with Convert.ToInt32, so "2" becomes 2 while a non-numeric
        // value throws into the catch.
        value = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconProximity", typeof(string));
        if (value != null)
          _Preferences.IbeaconProximity = Convert.ToInt32(value);
        
        value = GetNodeValue(optionsXmlDoc, "/Preferences/IbeaconDebug", typeof(bool));
        if (value != null)
          _Preferences.IbeaconDebug = Convert.ToBoolean(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/EdicolaOrder", typeof(string));
        if (value != null)
          _Preferences.EdicolaOrder = Convert.ToInt32(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/AppVersion", typeof(string));
        if (value != null)
          _Preferences.AppVersion = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/DocImported", typeof(bool));
        if (value != null)
          _Preferences.DocImported = Convert.ToBoolean(value);
        
        value = GetNodeValue(optionsXmlDoc, "/Preferences/ApiToken", typeof(string));
        if (value != null)
          _Preferences.ApiToken = Convert.ToString(value);

        value = GetNodeValue(optionsXmlDoc, "/Preferences/WelcomeNotify", typeof(string));
        if (value != null)
          _Preferences.WelcomeNotify = Convert.ToBoolean(value);
       }
      catch (Exception e)
      {
        Utils.WriteLog("Lettura preferenze", e.Message);
      }

    }

    public void Save()
    {
      // Without a prior Load nothing is written, so an object never filled from the file cannot
      // overwrite it with defaults.
      if (!_Initialized)
        return;

      var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library");
      dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
      if (!Directory.Exists(dir))
        Directory.CreateDirectory(dir);

      var optionsFilePath = Path.Combine(dir, OptionsFileName);


      // Booleans are written with ToString as "True" or "False", which bool.TryParse in
      // GetNodeValue reads back. Numbers are written as plain digits for Convert.ToInt32.
      try
      {
        // The document is built by string concatenation. A few fields are wrapped in CDATA; the
        // other strings are escaped.
        var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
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

        // Parsing the built string first means text that is not well-formed XML throws here and is
        // logged before any write to the file.
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xml);

        xmlDoc.Save(optionsFilePath);
      }
      catch (Exception e)
      {
        Utils.WriteLog("Scrittura preferenze", e.Message);
      }

    }

    /// <summary>
    /// Recupero del valore del nodo. es GetNodeValue(optionsXmlDoc, Choice/UserDefined)
    /// </summary>
    /// <param name="optionsXmlDoc">documento xml</param>
    /// <param name="nodePath">percorso</param>
    /// <param name="valType">tipo dell'oggetto restituito</param>
    /// <returns>The node value.</returns>
    private string GetNodeValue(XmlDocument optionsXmlDoc, string nodePath, Type valType)
    {
      try
      {
        // nodePath is an absolute XPath such as "/Preferences/PinCode". A missing element leaves
        // node null and the method returns null.
        var node = optionsXmlDoc.SelectSingleNode(nodePath);
        if (node != null)
        {
          var nodeText = node.InnerText;
          // The int and bool checks only decide which return statement is reached. In every branch
          // the element's text is returned, so "abc" requested as int still comes back as "abc".
          if (valType == typeof(int))
          {
            int numValue;
            if (int.TryParse(nodeText, out numValue))
              return nodeText;
          }
          else if (valType == typeof(bool))
          {
            bool boolValue;
            if (bool.TryParse(nodeText, out boolValue))
              return nodeText;
          }
          return node.InnerText;
        }
      }
      catch (Exception)
      {
      }
      // Also reached when XPath evaluation throws, since the catch swallows the exception.
      return null;
    }
  }
}
