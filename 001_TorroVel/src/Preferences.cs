/*
 * Holds the application's settings in memory: PIN, download credentials, cart user data, beacon
 * options and a few flags. The constructor overwrites the field initializers with the Default
 * constants and fixed starting values, so a new instance starts with downloads enabled, PIN
 * disabled and beacon proximity 1. Each guarded setter assigns only when the value differs, which
 * ends the same as a plain assignment.
 */
using TorroVel;

namespace TorroVel
{
	public class Preferences
	{
		/// <summary>
		/// These defaults are applied by the constructor, which is why DownloadEnabled starts true
		/// even though its field initializer says false.
		/// </summary>
		const string DefaultPinCode = "";
		const string DefaultDownloadUsername = "";
		const string DefaultDownloadPassword = "";
		const bool DefaultDownloadEnabled = true;
		const bool DefaultPinEnabled = false;


		private bool _DownloadEnabled = false;
		private bool _PinEnabled = false;
		private string _PinCode = null;
		private string _DownloadPassword;
		private string _DownloadUsername;
		private bool _AlreadyRun;
		private string _ApkDownloaded;
		private string _CartUserName;
		private string _CartUserId;
		private string _CartDestMail;
		private bool _IbeaconEnabled;
		private string _IbeaconUUID;
		private int _IbeaconProximity;
		private bool _IbeaconDebug;

		public bool DownloadEnabled {
			get {
				return _DownloadEnabled;
			}
			set {
				if (_DownloadEnabled != value) {
					_DownloadEnabled = value;
				}
			}
		}

		public bool PinEnabled {
			get{ return _PinEnabled; }
			set {
				if (_PinEnabled != value) {
					_PinEnabled = value;
				}
			}
		}

		public string PinCode {
			get{ return _PinCode; }
			set{ 
				if (_PinCode != value) {
					_PinCode = value;
				}
			}
		}

		public string DownloadPassword {
			get { return _DownloadPassword; }
			set {
				if (_DownloadPassword != value) {
					_DownloadPassword = value;
				}
			}
		}

		public string DownloadUsername {
			get { return _DownloadUsername; }
			set {
				if (_DownloadUsername != value) {
					_DownloadUsername = value;
				}
			}
		}

		/// <summary>
		/// AppVersion, ApiToken, WelcomeNotify, EdicolaOrder and DocImported are plain fields with
		/// no change check; the constructor does not set DocImported, so it starts false.
		/// </summary>
		public string AppVersion = "";
		public string ApiToken = "";

		public bool WelcomeNotify = true;
		public bool AlreadyRun 
		{
			get { return _AlreadyRun; }
			set { _AlreadyRun = value; }
		}
		
		public string ApkDownloaded
		{
			get { return _ApkDownloaded; }
			set { _ApkDownloaded = value; }
		}
		
		/// <summary>
		/// Ordine.MailBody reads CartUserName and CartUserId from the instance obtained through the
		/// preferences manager, so these two values appear in each order mail.
		/// </summary>
		public string CartUserName {
			get { return _CartUserName; }
			set {
				if (_CartUserName != value) {
					_CartUserName = value;
				}
			}
		}
		
		public string CartUserId {
			get { return _CartUserId; }
			set {
				if (_CartUserId != value) {
					_CartUserId = value;
				}
			}
		}
		
		public string CartDestMail {
			get { return _CartDestMail; }
			set {
				if (_CartDestMail != value) {
					_CartDestMail = value;
				}
			}
		}

		public bool IbeaconEnabled {
			get { return _IbeaconEnabled; }
			set {
				if (_IbeaconEnabled != value) {
					_IbeaconEnabled = value;
				}
			}
		}
		
		public string IbeaconUUID {
			get { return _IbeaconUUID; }
			set {
				if (_IbeaconUUID != value) {
					_IbeaconUUID = value;
				}
			}
		}

		public int IbeaconProximity {
			get { return _IbeaconProximity; }
			set {
				if (_IbeaconProximity != value) {
					_IbeaconProximity = value;
				}
			}
		}

		public bool IbeaconDebug {
			get { return _IbeaconDebug; }
			set {
				if (_IbeaconDebug != value) {
					_IbeaconDebug = value;
				}
			}
		}
		
		public int EdicolaOrder;

		public bool DocImported;

		/// <summary>
		/// Runs after the field initializers, so the values set here win; for example _PinCode goes
		/// from null to DefaultPinCode.
		/// </summary>
		public Preferences() {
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
