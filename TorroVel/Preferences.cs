/*
 * Holds per-user preferences: PIN lock, download credentials, cart identity, iBeacon options and a
 * few plain public fields. The constructor fills every backing field with a default. After that,
 * each property is a straight read and write with no validation and no change notification.
 */
namespace TorroVel
{
	public class Preferences
	{
        /// <summary>
        /// The string defaults are empty, not null, so a fresh instance returns empty strings until
        /// values are assigned.
        /// </summary>
        private const string DefaultPinCode = "";
        private const string DefaultDownloadUsername = "";
        private const string DefaultDownloadPassword = "";
        private const bool DefaultDownloadEnabled = true;
        private const bool DefaultPinEnabled = false;
        /// <summary>
        /// The backing fields are set only in the constructor and in the property setters.
        /// </summary>
        private bool _DownloadEnabled;
        private bool _PinEnabled;
        private string _PinCode;
        private string _DownloadPassword;
        private string _DownloadUsername;
		private bool _AlreadyRun;
		private string _ApkDownloaded;
        /// <summary>
        /// The cart fields are given the same empty string here and again in the constructor.
        /// </summary>
        private string _CartUserName = "";
        private string _CartUserId = "";
        private string _CartDestMail = "";
        private bool _IbeaconEnabled;
        private string _IbeaconUUID;
        /// <summary>
        /// Starts at 1 in the constructor rather than at int's default of zero.
        /// </summary>
        private int _IbeaconProximity;
        private bool _IbeaconDebug;


        public bool DownloadEnabled
        {
            get
            {
                return _DownloadEnabled;
            }

            set
            {
                // The inequality check only skips writing an equal value, so the result is the
                // same as a plain assignment. The other guarded setters in this class behave the
                // same way.
                if (_DownloadEnabled != value)
                    _DownloadEnabled = value;
            }
        }
        public bool PinEnabled
        {
            get
            {
                return _PinEnabled;
            }

            set
            {
                if (_PinEnabled != value)
                    _PinEnabled = value;
            }
        }
        public string PinCode
        {
            get
            {
                return _PinCode;
            }

            set
            {
                if (_PinCode != value)
                    _PinCode = value;
            }
        }
        public string DownloadPassword
        {
            get
            {
                return _DownloadPassword;
            }

            set
            {
                if (_DownloadPassword != value)
                    _DownloadPassword = value;
            }
        }
        public string DownloadUsername
        {
            get
            {
                return _DownloadUsername;
            }

            set
            {
                if (_DownloadUsername != value)
                    _DownloadUsername = value;
            }
        }
        /// <summary>
        /// AlreadyRun and ApkDownloaded assign without a guard; they start as false and as an empty
        /// string.
        /// </summary>
        public bool AlreadyRun
        {
            get
            {
                return _AlreadyRun;
            }

            set
            {
                _AlreadyRun = value;
            }
        }

        public string ApkDownloaded
        {
            get
            {
                return _ApkDownloaded;
            }

            set
            {
                _ApkDownloaded = value;
            }
        }

        public string CartUserName
        {
            get
            {
                return _CartUserName;
            }

            set
            {
                if (_CartUserName != value)
                {
                    _CartUserName = value;
                }
            }
        }

        public string CartUserId
        {
            get
            {
                return _CartUserId;
            }

            set
            {
                if (_CartUserId != value)
                {
                    _CartUserId = value;
                }
            }
        }

        public string CartDestMail
        {
            get
            {
                return _CartDestMail;
            }

            set
            {
                if (_CartDestMail != value)
                {
                    _CartDestMail = value;
                }
            }
        }

        public bool IbeaconEnabled
        {
            get
            {
                return _IbeaconEnabled;
            }

            set
            {
                if (_IbeaconEnabled != value)
                {
                    _IbeaconEnabled = value;
                }
            }
        }

        /// <summary>
        /// Starts as an empty string, not null.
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

        public int IbeaconProximity
        {
            get
            {
                return _IbeaconProximity;
            }

            set
            {
                if (_IbeaconProximity != value)
                {
                    _IbeaconProximity = value;
                }
            }
        }

        public bool IbeaconDebug
        {
            get
            {
                return _IbeaconDebug;
            }

            set
            {
                if (_IbeaconDebug != value)
                {
                    _IbeaconDebug = value;
                }
            }
        }

        /// <summary>
        /// These public fields are initialised inline rather than in the constructor. EdicolaOrder
        /// has no initialiser and starts at 0.
        /// </summary>
        public string AppVersion = "";
        public string ApiToken = "";
        public bool WelcomeNotify = true;
        public int EdicolaOrder;
        public bool DocImported = false;

        /// <summary>
        /// Runs after the inline field initialisers, so the values it sets win. It sets each
        /// backing field from the constants above or from a literal.
        /// </summary>
        public Preferences()
        {
            
            _PinEnabled = DefaultPinEnabled;
            _PinCode = DefaultPinCode;
            _DownloadEnabled = DefaultDownloadEnabled;
            _DownloadUsername = DefaultDownloadUsername;
            _DownloadPassword = DefaultDownloadPassword;
			_AlreadyRun = false;
			_ApkDownloaded = "";
            _CartUserName = "";
            _CartUserId = "";
            _CartDestMail = "";
            _IbeaconEnabled = false;
            _IbeaconUUID = "";
            _IbeaconProximity = 1;
            _IbeaconDebug = false;
            EdicolaOrder = 0;
            

        }
	}
}
