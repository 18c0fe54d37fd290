/*
 * Holds app-wide configuration: bar visibility and colours, feature switches for newsstand,
 * download, cart, PIN and iBeacon, storage paths, API credentials and device details. The
 * constructor sets most values from the constants at the top. The device fields, AppId, NotePath,
 * StatsPath and others keep the language default (null, false or 0) until assigned. CultureI is
 * the only property with logic: it creates its value lazily on first read. Every other property
 * stores its value without validation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TorroVel
{
    public class Settings
    {
        /// <summary>
        /// Constructor defaults. As consts, they are fixed at compile time and shared by every
        /// instance.
        /// </summary>
        private const bool DefaultToolbarVisible = true;
        private const bool DefaultBottombarVisible = true;
        private const bool DefaultSwipeEnabled = true;
        private const bool DefaultRotationEnabled = true;
        private const bool DefaultReadPdf = true;
        private const bool DefaultBookPage = true;
        private const string DefaultDownloadUrl = "";
        private const bool DefaultNotifications = true;
        private const bool DefaultSingola = false;
        private const bool DefaultEdicola = true;
        private const bool DefaultDownload = true;
        private const bool DefaultSettings = false;
        private const bool DefaultUtenti = true;
        /// <summary>
        /// DocBarHeight and its iPhone variant have equal defaults but are stored separately, so
        /// either can change on its own.
        /// </summary>
        private const int DefaultDocBarHeight = 44;
        private const int DefaultDocBarHeight_Iphone = 44;
        /// <summary>
        /// Colours are plain strings that are never parsed here. Some defaults have a leading "#"
        /// and some do not, and each is stored exactly as written.
        /// </summary>
        private const string DefaultNavigationBarColor = "#006aad";
        private const string DefaultTintColor = "ffffff";
        private const string DefaultNavigationBarButtonColor = "";
        private const string DefaultToolbarBarColor = "#006aad";
        private const float DefaultNavigationBarFontSize = 15f;
        private const string DefaultButtonColor = "00ff00";
        private const string DefaultTableBackgroudColor = "";
        private bool _ToolbarVisible;
        private bool _BottombarVisible;
        private bool _SwipeEnabled;
        private bool _RotationEnabled;
        private bool _ReadPdf;
        private bool _BookPage;
        private string _DownloadUrl;
        private string _NavigationBarColor;
        private string _TintColor;
        private string _ButtonColor;
        private bool _StatusBarLight;
        private string _NavigationBarButtonColor;
        private string _ToolbarBarColor;
        private float _NavigationBarFontSize;
        /// <summary>
        /// Null until CultureI is first read or assigned.
        /// </summary>
        private CultureInfo _CultureI;
        private string _TableBackgroudColor;
        private string _DocPath;
        private string _SharedPath;
        private string _NotePath;
        private string _StatsPath;
        private bool _Debug;
        private const bool DefaultDebug = false;
        private int _DocBarHeight;
        private int _DocBarHeight_Iphone;
        private bool _EdicolaEnabled;
        private bool _SingolaApp;
        private bool _DownloadEnabled;
        private bool _SettingsEnabled;
        private bool _CartEnabled;
        private bool _Ibeacon;
        private bool _DownloadUtenti;
        /// <summary>
        /// A bool feature switch; it is separate from the download password string held by
        /// Preferences.
        /// </summary>
        private bool _DownloadPassword;
        private bool _NotificationsEnabled;
        private string _Credits;
        private string _PublicKey;
        private string _InpubVersion;
        private bool _ShareDir;
        private string _AppId;
        private string _IbeaconUUID;
        private bool _PinEnabled;
        private bool _PasswordReset;
        private bool _EdicolaSearch;
        private bool _InAppPurchase;
        private bool _DownloadAsHome;
        /// <summary>
        /// A plain public list; its contents can be changed directly, without going through any
        /// property.
        /// </summary>
        public List<string> SystemMenu;
        /// <summary>
        /// Held as object, so this class needs no platform types; code that uses it must cast it.
        /// </summary>
        public object AndroidContext;
        public string AndroidDocumentUri;
        public string AndroidDocumentTreeUri;
        /// <summary>
        /// The device fields are never set by this class and stay null until assigned.
        /// </summary>
        public string DeviceUID;
        public string AnalyticsID;
        public DocumentOS DeviceOS;
        public DocumentDevice DeviceType;
        public string DeviceName;
        public string DeviceModel;
        public string DeviceOsVersion;
        public string DeviceToken;
        public string DeviceAppName;
        public string DeviceLanguage;
        /// <summary>
        /// Starts false because the constructor does not set it.
        /// </summary>
        public bool DocAutoplayRun;

        public bool ToolbarVisible
        {
            get
            {
                return _ToolbarVisible;
            }

            set
            {
                // Like the other guarded setters here, the inequality check only avoids rewriting
                // an equal value, so it behaves as a plain assignment.
                if (_ToolbarVisible != value)
                    _ToolbarVisible = value;
            }
        }
        public bool BottombarVisible
        {
            get
            {
                return _BottombarVisible;
            }

            set
            {
                if (_BottombarVisible != value)
                    _BottombarVisible = value;
            }
        }
        public bool SwipeEnabled
        {
            get
            {
                return _SwipeEnabled;
            }

            set
            {
                if (_SwipeEnabled != value)
                    _SwipeEnabled = value;
            }
        }
        public bool RotationEnabled
        {
            get
            {
                return _RotationEnabled;
            }

            set
            {
                if (_RotationEnabled != value)
                    _RotationEnabled = value;
            }
        }
        public bool ReadPdf
        {
            get
            {
                return _ReadPdf;
            }

            set
            {
                if (_ReadPdf != value)
                    _ReadPdf = value;
            }
        }
        public bool BookPage
        {
            get
            {
                return _BookPage;
            }

            set
            {
                if (_BookPage != value)
                    _BookPage = value;
            }
        }
        public string DownloadUrl
        {
            get
            {
                return _DownloadUrl;
            }

            set
            {
                if (_DownloadUrl != value)
                    _DownloadUrl = value;
            }
        }
        /// <summary>
        /// The colour and font setters assign without a guard and without any format check, so any
        /// string, including an empty one, is accepted.
        /// </summary>
        public string NavigationBarColor
        {
            get
            {
                return _NavigationBarColor;
            }

            set
            {
                    _NavigationBarColor = value;
            }
        }
        public string TintColor
        {
            get
            {
                return _TintColor;
            }

            set
            {
                    _TintColor = value;
            }
        }
        public string ButtonColor
        {
            get
            {
                return _ButtonColor;
            }

            set
            {
                    _ButtonColor = value;
            }
        }
        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        public bool StatusBarLight
        {
            get
            {
                return _StatusBarLight;
            }

            set
            {
                    _StatusBarLight = value;
            }
        }
        public string NavigationBarButtonColor
        {
            get
            {
                return _NavigationBarButtonColor;
            }

            set
            {
                    _NavigationBarButtonColor = value;
            }
        }
        public string ToolbarBarColor
        {
            get
            {
                return _ToolbarBarColor;
            }

            set
            {
                    _ToolbarBarColor = value;
            }
        }
        public float NavigationBarFontSize
        {
            get
            {
                return _NavigationBarFontSize;
            }

            set
            {
                    _NavigationBarFontSize = value;
            }
        }
        /// <summary>
        /// On first read, clones the current thread culture and caches the copy, so changes made to
        /// the returned object do not affect the thread's culture. The copy reflects the culture at
        /// the time of that first read. Assigning null makes the next read clone again.
        /// </summary>
        public CultureInfo CultureI
        {
            get
            {
                if (_CultureI == null)
                {
                    _CultureI = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                }
                return _CultureI;
            }

            set
            {
                _CultureI = value;
            }
        }
        public string TableBackgroudColor
        {
            get
            {
                return _TableBackgroudColor;
            }

            set
            {
                    _TableBackgroudColor = value;
            }
        }
        /// <summary>
        /// These menu colours are auto-properties that only the constructor initialises.
        /// </summary>
        public string MenuFondoColor { get; set; }
        public string MenuTextColor { get; set; }
        public string MenuSelColor { get; set; }

        /// <summary>
        /// DocPath and SharedPath both default to the personal folder. NotePath and StatsPath have
        /// no default and stay null until set.
        /// </summary>
        public string DocPath
        {
            get
            {
                return _DocPath;
            }

            set
            {
                _DocPath = value;
            }
        }

        public string SharedPath
        {
            get
            {
                return _SharedPath;
            }

            set
            {
                _SharedPath = value;
            }
        }

        public string NotePath
        {
            get
            {
                return _NotePath;
            }

            set
            {
                _NotePath = value;
            }
        }

        public string StatsPath
        {
            get
            {
                return _StatsPath;
            }

            set
            {
                _StatsPath = value;
            }
        }

        public bool Debug
        {
            get
            {
                return _Debug;
            }

            set
            {
                _Debug = value;
            }
        }

        /// <summary>
        /// Heights are plain ints with no range check.
        /// </summary>
        public int DocBarHeight
        {
            get
            {
                return _DocBarHeight;
            }

            set
            {
                _DocBarHeight = value;
            }
        }

        public int DocBarHeight_Iphone
        {
            get
            {
                return _DocBarHeight_Iphone;
            }

            set
            {
                _DocBarHeight_Iphone = value;
            }
        }

        public bool EdicolaEnabled
        {
            get
            {
                return _EdicolaEnabled;
            }

            set
            {
                _EdicolaEnabled = value;
            }
        }

        public bool SingolaApp
        {
            get
            {
                return _SingolaApp;
            }

            set
            {
                _SingolaApp = value;
            }
        }

        /// <summary>
        /// Starts true through DefaultDownload.
        /// </summary>
        public bool DownloadEnabled
        {
            get
            {
                return _DownloadEnabled;
            }

            set
            {
                _DownloadEnabled = value;
            }
        }

        public bool SettingsEnabled
        {
            get
            {
                return _SettingsEnabled;
            }

            set
            {
                _SettingsEnabled = value;
            }
        }

        /// <summary>
        /// CartEnabled and Ibeacon have no constants; the constructor sets them to false directly.
        /// </summary>
        public bool CartEnabled
        {
            get
            {
                return _CartEnabled;
            }

            set
            {
                _CartEnabled = value;
            }
        }

        public bool Ibeacon
        {
            get
            {
                return _Ibeacon;
            }

            set
            {
                _Ibeacon = value;
            }
        }

        public bool DownloadUtenti
        {
            get
            {
                return _DownloadUtenti;
            }

            set
            {
                _DownloadUtenti = value;
            }
        }

        public bool DownloadPassword
        {
            get
            {
                return _DownloadPassword;
            }

            set
            {
                _DownloadPassword = value;
            }
        }

        public bool NotificationsEnabled
        {
            get
            {
                return _NotificationsEnabled;
            }

            set
            {
                _NotificationsEnabled = value;
            }
        }

        public string Credits
        {
            get
            {
                return _Credits;
            }

            set
            {
                _Credits = value;
            }
        }

        public string PublicKey
        {
            get
            {
                return _PublicKey;
            }

            set
            {
                _PublicKey = value;
            }
        }

        /// <summary>
        /// The constructor sets it to "1.0.0".
        /// </summary>
        public string InpubVersion
        {
            get
            {
                return _InpubVersion;
            }

            set
            {
                _InpubVersion = value;
            }
        }

        public bool ShareDir
        {
            get
            {
                return _ShareDir;
            }

            set
            {
                _ShareDir = value;
            }
        }

        public string AppId
        {
            get
            {
                return _AppId;
            }

            set
            {
                _AppId = value;
            }
        }

        /// <summary>
        /// Starts empty, whereas AppId has no default and stays null.
        /// </summary>
        public string IbeaconUUID
        {
            get
            {
                return _IbeaconUUID;
            }

            set
            {
                if (_IbeaconUUID != value)
                {
                    _IbeaconUUID = value;
                }
            }
        }

        /// <summary>
        /// Instance field initialisers run before the constructor body, so these paths are ready
        /// when the constructor copies them into _SharedPath and _DocPath. Each new instance
        /// queries the platform folder again.
        /// </summary>
        private string DefaultSharedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        private string DefaultDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// The constructor sets it to true. Preferences has its own PinEnabled, which defaults to
        /// false; the two are separate values.
        /// </summary>
        public bool PinEnabled
        {
            get
            {
                return _PinEnabled;
            }

            set
            {
                _PinEnabled = value;
            }
        }

        public bool PasswordReset
        {
            get
            {
                return _PasswordReset;
            }

            set
            {
                _PasswordReset = value;
            }
        }

        public bool EdicolaSearch
        {
            get
            {
                return _EdicolaSearch;
            }

            set
            {
                _EdicolaSearch = value;
            }
        }

        /// <summary>
        /// An auto-property with no constructor default, so it starts at 0.
        /// </summary>
        public int EdicolaOrder { get; set; }

        public bool InAppPurchase
        {
            get
            {
                return _InAppPurchase;
            }

            set
            {
                _InAppPurchase = value;
            }
        }

        /// <summary>
        /// Both start as empty strings from the constructor.
        /// </summary>
        public string ApiClientId { get; set; }
        public string ApiClientSecret { get; set; }

        public bool DownloadAsHome
        {
            get
            {
                return _DownloadAsHome;
            }

            set
            {
                _DownloadAsHome = value;
            }
        }

        /// <summary>
        /// Fills the backing fields from the constants and sets the rest with literals. Members not
        /// mentioned here keep null, false or 0.
        /// </summary>
        public Settings()
        {
            _ToolbarVisible = DefaultToolbarVisible;
            _BottombarVisible = DefaultBottombarVisible;
            _SwipeEnabled = DefaultSwipeEnabled;
            _RotationEnabled = DefaultRotationEnabled;
            _ReadPdf = DefaultReadPdf;
            _BookPage = DefaultBookPage;
            _DownloadUrl = DefaultDownloadUrl;
            _NavigationBarColor = DefaultNavigationBarColor;
            _TintColor = DefaultTintColor;
            _NavigationBarButtonColor = DefaultNavigationBarButtonColor;
            _ToolbarBarColor = DefaultToolbarBarColor;
            _NavigationBarFontSize = DefaultNavigationBarFontSize;
            _TableBackgroudColor = DefaultTableBackgroudColor;
            _ButtonColor = DefaultButtonColor;
            _SharedPath = this.DefaultSharedPath;
            _DocPath = this.DefaultDocPath;
            _Debug = DefaultDebug;
            _DocBarHeight = DefaultDocBarHeight;
            _DocBarHeight_Iphone = DefaultDocBarHeight_Iphone;
            _SingolaApp = DefaultSingola;
            _EdicolaEnabled = DefaultEdicola;
            _DownloadEnabled = DefaultDownload;
            _SettingsEnabled = DefaultSettings;
            _DownloadUtenti = DefaultUtenti;
            // These three have no constants and are set with literals.
            _DownloadPassword = false;
            _CartEnabled = false;
            _Ibeacon = false;
            _IbeaconUUID = "";
            _NotificationsEnabled = DefaultNotifications;
            _Credits = "";
            _PublicKey = "";
            _InpubVersion = "1.0.0";
            _ShareDir = false;
            _PinEnabled = true;
            _PasswordReset = true;
            _EdicolaSearch = true;
            this.AnalyticsID = "";
            this.InAppPurchase = false;
            // Six menu entries by default. Each instance gets its own new list, so changing one
            // does not affect another.
            SystemMenu = new List<string>() { "edicola", "download", "impostazioni", "crediti", "ordini", "carrello" };
            MenuFondoColor = "999999";
            // The menu text colour reuses the tint colour default.
            MenuTextColor = DefaultTintColor;
            MenuSelColor = "808080";
            ApiClientId = "";
            ApiClientSecret = "";
            _DownloadAsHome = false;
        }
	}
}
