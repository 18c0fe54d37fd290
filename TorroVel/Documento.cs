using System;
using System.Security;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TorroVel
{
	/// <summary>
	/// A downloaded document, loaded from index.xml in its folder.
	/// </summary>
	public class Documento
	{
		// MARK: - Variables
		#region Variables
		/// <summary>
		/// Identificativo Documento
		/// </summary>
		public string ID { get; set;}
		/// <summary>
		/// Nome file scaricato
		/// </summary>
		public string NomeFile { get; set;}
		/// <summary>
		/// Versione file .indd, stringa numerica
		/// </summary>
		public string Versione { get; set; }
		/// <summary>
		/// Script di adattamento automatico
		/// </summary>
		public string Script { get; set;}
		/// <summary>
		/// Titolo del documento
		/// </summary>
		public string Titolo { get; set;}
		/// <summary>
		/// Larghezza originale pagina
		/// </summary>
		public int Larghezza { get; set;}
		/// <summary>
		/// Altezza originale pagina
		/// </summary>
		public int Altezza { get; set;}
		/// <summary>
		/// Articoli (pagine) documento
		/// </summary>
		public List<Articolo> Articoli { get; set;}
		/// <summary>
		/// Visulizzazione barre
		/// </summary>
		public bool VisioneBarre { get; set;}
		/// <summary>
		/// Gestione visualizzazione barre
		/// </summary>
		public bool GestioneBarre { get; set; }
		/// <summary>
		/// Swipe
		/// </summary>
		public bool Swipe { get; set; }
		/// <summary>
		/// Abilita zoom
		/// </summary>
		public bool AbilitaZoom { get; set; }
		/// <summary>
		/// Autore
		/// </summary>
		public string Autore { get; set; }
		/// <summary>
		/// Orientamento della pagina
		/// </summary>
		public string Orientamento { get; set; }
		/// <summary>
		/// Orientamento automatico della pagina
		/// </summary>
		public bool AutoOrients { get; set;}
		/// <summary>
		/// Data pubblicazione
		/// </summary>
		public DateTime DataPubblicazione { get; set; }
		/// <summary>
		/// Data scadenza
		/// </summary>
		public DateTime DataScadenza { get; set; }
		/// <summary>
		/// Colore di sfondo
		/// </summary>
		public int coloreFondo { get; set; }
		/// <summary>
		/// Immagine di copertina
		/// </summary>
		public string Copertina { get; set;}
		/// <summary>
		/// Numero pagina rotazione
		/// </summary>
		public int RotNumPage { get; set; }
		/// <summary>
		/// PDF
		/// </summary>
		public bool IsPDF{ get; set; }
		/// <summary>
		/// path
		/// </summary>
		public string Path{ get ; set; }
		/// <summary>
		/// Note Utenti
		/// </summary>
		public bool NoteUtenti { get; set; }
		/// <summary>
		/// Modalità facing page
		/// </summary>
		public bool BookPage { get; set ; }
		/// <summary>
		/// Scroll verticale
		/// </summary>
		public bool ScrollVerticale { get; set; }
		/// <summary>
		/// Store OS (Android, iOS, MD)
		/// </summary>
		public DocumentOS OS { get; set;}
		/// <summary>
		/// Version of the layout
		/// </summary>
		public int Major { get; set;}
		/// <summary>
		/// Minor of the layout
		/// </summary>
		public int Minor { get; set;}
		/// <summary>
		/// Search with code
		/// </summary>
		public bool SearchText { get; set;}
		#endregion

		// MARK: - Properties
		#region Properties
		/// <summary>
		/// Local Path
		/// </summary>
		public string LocalPath {

			// Path relative to the documents folder, e.g. "/docs/a/b" under "/docs" gives "a/b".
			get { 
				var dir = DataManager.Get<ISettingsManager>().Settings.DocPath;
				var d = new DirectoryInfo(dir);
				var path = Path.Replace (d.FullName, "").Trim ('/');
				return path;
			}
		}
		#endregion

		// MARK: - Constructor
		#region Constructor
		public Documento ()
		{
		}
		public Documento(string path) {

			// A missing folder or index.xml leaves the object empty, with Path and Articoli unset.
			if (!Directory.Exists (path))
				return;

			string xmlPath = System.IO.Path.Combine (path, "index.xml");
			if (!File.Exists (xmlPath))
				return;

			var document = XDocument.Load(xmlPath);
			var docNode = document.Element ("mb_documento");
			Path = path;
			Titolo = docNode.Element ("titolo").Value;
			// idDocumento is used when present, otherwise idPubblicazione.
			if (docNode.Attribute ("idDocumento") != null) {
				ID = docNode.Attribute ("idDocumento").GetStringValue();
			}else{
				ID = docNode.Attribute ("idPubblicazione").GetStringValue ();
			}
			LoadArticoli ();
		}
		#endregion

		// MARK: - Public Methods
		#region Public Methods
		public void LoadArticoli()
		{

			string xmlPath = System.IO.Path.Combine (Path, "index.xml");
			if (!File.Exists (xmlPath))
				return;
			
			var document = XDocument.Load(xmlPath);
			var docNode = document.Element ("mb_documento");



			var articoli = new List<Articolo> ();

			// All articolo elements at any depth, numbered from 1 in document order.
			var nodes = docNode.Descendants("articolo").Select (a => a);
			int index = 1;
			foreach (var node in nodes)
			{
				// A page that throws is logged and skipped; index is not advanced, so the next
				// page takes its number.
				try{
					var art = new Articolo(node, index, this.Path);
					// aggiungi anche id documento
					art.IdDocumento = ID;
					index++;
					document = null;
					articoli.Add(art);

				}catch(Exception e){
					string msg = "Errore lettura articolo " + index.ToString();
					Utils.WriteLog (msg, e.Message);
				}
			}
			Articoli = articoli;
		}
		/// <summary>
		/// Testis the xml is readable.
		/// </summary>
		/// <returns><c>true</c>, if xml is readable was testiss,d, <c>false</c> otherwise.</returns>
		public bool TestiXmlIsReadable()
		{
			string xml = System.IO.Path.Combine (Path, "testi.xml");
			try{
				XDocument doc = XDocument.Load(xml);
				// Readable means at least one textFrame with non-empty text; a load error counts
				// as unreadable.
				var elements = doc.Descendants ("textFrame").Where (el => el.Value != "");
				if (elements.Count () > 0)
					return true;
				else
					return false;
				
			}catch(Exception ex) {
				Utils.WriteLog ("TestiXmlIsReadable", ex.Message);
				return false;
			}
		}
		/// <summary>
		/// Returns double array
		/// </summary>
		/// <returns>The articoli double.</returns>
		/// <param name="bookPage">If set to <c>true</c> book page.</param>
		public List<List<Articolo>> GetArticoliDouble(bool bookPage=false)
		{
			// Groups pages in pairs, e.g. 5 pages give [1,2][3,4][5].
			List<List<Articolo>> art = new List<List<Articolo>>();
			List<Articolo> book = new List<Articolo>();
			for (int i=0; i < Articoli.Count; i++) {
				// In book mode the first slot is null so page 1 stands alone on the right, e.g. 5
				// pages give [null,1][2,3][4,5].
				if (i == 0 & bookPage == true) {
					book.Add(null);
				}
				book.Add (Articoli [i]);
				if (book.Count == 2 || i == Articoli.Count - 1) {
					art.Add (book);
					book = new List<Articolo>();
				}
			}
			return art;
		}
		#endregion

	}
}
