using System;
using System.IO;
using System.Security.Cryptography;

namespace TorroVel
{
	/// <summary>
	/// A downloadable document entry with its store and purchase data.
	/// </summary>
	public class Download
	{
		// MARK: - Variable
		#region Variable
		/// <summary>
		/// ID
		/// </summary>
		public string ID { get; set;}
		/// <summary>
		/// Uri documento da scaricare
		/// </summary>
		public Uri Uri { get; set;}
		/// <summary>
		/// Uri immagine documento
		/// </summary>
		public Uri ImageUri { get; set; }
		/// <summary>
		/// nome con il quale salvare il documento
		/// </summary>
		public string FileName { get; set;}
		/// <summary>
		/// Percorso relativo del documento
		/// </summary>
		public string RelativePath { get;set;}
		/// <summary>
		/// Titolo
		/// </summary>
		public string Titolo { get;set;}
		/// <summary>
		/// Autore
		/// </summary>
		public string Autore { get; set; }
		/// <summary>
		/// Data di pubblicazione del documento
		/// </summary>
		public DateTime DataPubblicazione { get; set; }
		/// <summary>
		/// Data di scadenza del documento
		/// </summary>
		public DateTime DataScadenza { get; set;}
		/// <summary>
		/// Stato Download
		/// </summary>
		public DownloadStato Stato { get; set; }
		/// <summary>
		/// Tipo documento: MB, PDF
		/// </summary>
		public string Tipo { get; set; }
		/// <summary>
		/// Dimensione documento Kbyte
		/// </summary>
		public long Dimensione { get; set; }
		/// <summary>
		/// Chiave database
		/// </summary>
		public string IdDb { get; set; }
		/// <summary>
		/// ID del prodotto in-app-purchase (per iOS e Android)
		/// </summary>
		public string IapID { get;set; }
		/// <summary>
		/// Indica se il prodotto è stato acquistato
		/// </summary>
		public bool IapAcquistato { get; set; }
		/// <summary>
		/// Data acquosto
		/// </summary>
		public DateTime IapDataAcquisto { get; set; }
		/// <summary>
		/// Prezzo acquisto
		/// </summary>
		public string IapPrezzo { get;set; }
		#endregion

		// MARK: - Constructor
		#region Constructor
		/// <summary>
		/// Inizializes a new instance of the <see cref="Download"/> class
		/// </summary>
		public Download ()
		{
			// IapID starts empty rather than null.
			IapID = "";
		}
		public string ImageKey { 
			// Key built from title, publication date and size, so changing any of them gives a new
			// key; the date text follows the current culture.
			get{ return Utils.md5 (this.Titolo + "_" + this.DataPubblicazione.ToString () + "_" + this.Dimensione.ToString ());} 
		}
		#endregion

		// Methods
		/// <summary>
		/// Verifica se il download è presente il locale
		/// </summary>
		/// <returns>The local path.</returns>
		public string GetLocalPath()
		{
			// Returns the local path only if it exists: a pdf is a file named FileName, an mb is a
			// folder named ID plus ".mbp".
			string fileName = this.ID;
			// RelativePath is used only for its folder part.
			string dir = System.IO.Path.Combine (DataManager.Get<ISettingsManager>().Settings.DocPath , System.IO.Path.GetDirectoryName (RelativePath));
			if (this.Tipo == "pdf") {
				fileName = this.FileName;
				dir = System.IO.Path.Combine (dir, fileName);
				if (System.IO.File.Exists(dir))
					return dir;
			} else if (this.Tipo == "mb") {
				fileName += ".mbp";
				dir = System.IO.Path.Combine (dir, fileName);
				if (System.IO.Directory.Exists(dir))
					return dir;
			}
			// Any other type, or a missing file or folder, gives null.
			return null;
		}
	}
}
