/*
 * Describes one publication: either a folder holding an index.xml or a single PDF file. The
 * constructor reads only header fields, from the index or from the PDF file name. LoadDocuments
 * must run afterwards to fill Documenti, which PagesCount, CercaArticoli, GetDocumento and the
 * page conversions all read. Absolute pages run across the whole publication, relative pages
 * within one Documento, and each Documento counts one page per entry in its Articoli.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;


using ICSharpCode.SharpZipLib.Zip;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using System.Xml.Serialization;

namespace TorroVel
{
	public class Pubblicazione
	{
		public string ID { get; set; }
		public string NomeFile { get; set; }
		public string Versione { get; set; }
		public string Script { get; set; }
		public string Titolo { get; set; }
		public int Larghezza { get; set; }
		public int Altezza { get; set; }
		public List<Documento> Documenti { get; set; }
		public bool VisioneBarre { get; set; }
		public bool GestioneBarre { get; set; }
		public bool Swipe { get; set; }
		public bool AbilitaZoom { get; set; }
		public string Autore { get; set; }
		public string Orientamento { get; set; }
		public bool AutoOrients { get; set; }
		public DateTime DataPubblicazione { get; set; }
		public DateTime DataScadenza { get; set; }
		public int coloreFondo { get; set; }
		public string Copertina { get; set; }
		public int RotNumPage { get; set; }
		public bool IsPDF { get; set; }
		public string Path { get; set; }
		public bool NoteUtenti { get; set; }
		public bool BookPage { get; set; }
		public bool ScrollVerticale { get; set; }
		public DocumentOS OS { get; set; }
		public int Major { get; set; }
		public int Minor { get; set; }
		public bool SearchText { get; set; }
		public bool SwipeDocSeguente { get; set; }
		public bool SwipeDoc { get; set; }
		public string PinUscita { get; set; }
		public bool Autoplay { get; set; }
		public DateTime DataModificaFile { get; set; }

		/// <summary>
		/// Strips the configured DocPath from Path and trims slashes, so Path /docs/a/b.mbp under
		/// DocPath /docs gives a/b.mbp.
		/// </summary>
		public string LocalPath {
			get {
				// final part path without doc path!
				string docPath = DataManager.Get<ISettingsManager> ().Settings.DocPath;
				var di = new DirectoryInfo (docPath);
				var relPath = Path.Replace (di.FullName, "").Trim ('/');
				return relPath;
			}
		}

		public int PagesCount {
			get {
				if (Documenti != null) {
					return Documenti.Sum (l => l.Articoli.Count);
				}
				return 0;
			}
		}

		/// <summary>
		/// The path picks the branch. An existing directory is read from its index.xml, and an
		/// existing .pdf file gets fixed defaults. Anything else leaves every property at its
		/// default.
		/// </summary>
		public Pubblicazione (string path)
		{
		    if (System.IO.Directory.Exists(path)) {
				// CARICA LE INFO DELLA PUBBLICAZIONE
				var mb = new DirectoryInfo (path);
                // VERIFICA L'ESISTENZA DELL'INDEX
				try {
				    var indexFile = System.IO.Path.Combine(mb.FullName, "index.xml");

				    // Without index.xml, ID and every other field stay at their defaults.
				    if (File.Exists(indexFile)) {
				        var xIndex = XDocument.Load(indexFile);

				        var el = xIndex.Element("mb_pubblicazione");

                        // SE NON TROVO L'ELEMENTO DELLA PUBBLICAZIONE, GUARDO SE ESISTE QUELLO DEL DOCUMENTO
                        // ANCORA PER LA RETROCOMPATIBILITA' DOPO MIGRAZIONE A VERSIONE 3
				        if (el == null) {
                            el = xIndex.Element("mb_documento");
				        }
				        // If neither root element exists, el is null and this read throws; the
				        // catch below logs it and the object keeps what was set so far.
				        ID = XMLUtils.GetStringValue(el.Attribute("idPubblicazione"));
				        NomeFile = mb.Name;
						
				        Versione = XMLUtils.GetStringValue(el.Attribute("versione"));
				        Script = XMLUtils.GetStringValue(el.Attribute("script"));
						
				        // titolo, larghezza and altezza are required child elements. A missing
				        // one, or a non-numeric size, throws and leaves all later fields unset.
				        Titolo = el.Element("titolo").Value;
				        Autore = XMLUtils.GetStringValue(el.Attribute("autore"));
				        Larghezza = Convert.ToInt32(el.Element("larghezza").Value);
				        Altezza = Convert.ToInt32(el.Element("altezza").Value);
						
				        VisioneBarre = XMLUtils.GetBoolValue(el.Attribute("visioneBarre"));
				        GestioneBarre = XMLUtils.GetBoolValue(el.Attribute("gestioneBarre"));
				        Path = mb.FullName;
				        NoteUtenti = XMLUtils.GetBoolValue(el.Attribute("noteUtentePresenti"));
						
				        if (el.Attribute("swipe") != null) {
				            Swipe = XMLUtils.GetBoolValue(el.Attribute("swipe"));
				        }
						
				        AbilitaZoom = XMLUtils.GetBoolValue(el.Attribute("abilitaZoom"));

				        Orientamento = XMLUtils.GetStringValue(el.Attribute("orientamento"));
				        AutoOrients = XMLUtils.GetBoolValue(el.Attribute("autoOrients"));
                        DataPubblicazione = XMLUtils.GetDateTimeValue(el.Attribute("dataPubblicazione"));
				        OS = (DocumentOS)XMLUtils.GetIntValue(el.Attribute("os"));


				        Major = XMLUtils.GetIntValue(el.Attribute("major"));
				        Minor = XMLUtils.GetIntValue(el.Attribute("minor"));
                        
						
				        // The expiry date is stored as three one-character attributes; unless all
				        // three are non-empty, DataScadenza stays MinValue.
				        if (XMLUtils.GetStringValue(el.Attribute("c1")) != "" && XMLUtils.GetStringValue(el.Attribute("c2")) != "" && XMLUtils.GetStringValue(el.Attribute("c3")) != "") {
				            int c1 = char.ConvertToUtf32(XMLUtils.GetStringValue(el.Attribute("c1")), 0);
				            int c2 = char.ConvertToUtf32(XMLUtils.GetStringValue(el.Attribute("c2")), 0);
				            int c3 = char.ConvertToUtf32(XMLUtils.GetStringValue(el.Attribute("c3")), 0);

				            // Each part is a code point minus 64, and the year is offset from
				            // 2010: code points 67, 66 and 80 give day 3, month 2, year 2026. A
				            // month outside 1 to 12 makes DaysInMonth throw, and the catch logs
				            // it.
				            int day = c1 - 64;
				            int month = c2 - 64;
				            int year = c3 + 2010 - 64;
				            // A day past the end of the month is clamped to its last day, so day
				            // 31 in month 2 of 2026 becomes 28.
				            if (day <= DateTime.DaysInMonth(year, month)) {
				                DataScadenza = new DateTime(year, month, day);
				            } else {
				                DataScadenza = new DateTime(year, month, DateTime.DaysInMonth(year, month));
				            }
				        } else {
				            // NON IMPOSTATA
				            DataScadenza = DateTime.MinValue;
				        }

				        // PARAMETRI PER IL VOLTAPAGINE
				        if (el.Attribute("coloreFondo") != null) {
				            // The colour is parsed as hexadecimal. Base 16 accepts a 0x prefix, so
				            // the default 0xFFFFFF becomes 16777215.
				            coloreFondo = Convert.ToInt32(el.Attribute("coloreFondo").Value, 16);
				        } else {
				            coloreFondo = Convert.ToInt32("0xFFFFFF", 16);
				        }
						
				        int numP = XMLUtils.GetIntValue(el.Attribute("rotNumPage"));
				        // A missing or non-positive rotNumPage, or Orientamento equal to "O",
				        // forces RotNumPage to 1.
				        if (numP <= 0 || Orientamento == "O") {
				            numP = 1;
				        }
				        RotNumPage = numP;
						
				        // BookPage defaults to true when primaPag is absent, unlike most flags
				        // here, which default to false.
				        if (el.Attribute("primaPag") == null) {
				            BookPage = true;
				        } else {
				            BookPage = XMLUtils.GetBoolValue(el.Attribute("primaPag"));
				        }

				        string verso = XMLUtils.GetStringValue(el.Attribute("verso"));
				        if (verso.ToUpper() == "V") {
				            ScrollVerticale = true;
				        } else {
				            ScrollVerticale = false;
				        }
						
				        // COPERTINA
				        String copertina = "";
				        Copertina = "";
				        // The cover comes from the copertina element, or falls back to
				        // copertina.jpg. Copertina gets the full path only if that file exists,
				        // else it stays empty.
				        if (el.Element("copertina") != null) {
				            copertina = el.Element("copertina").Value;
				        } else {
				            copertina = "copertina.jpg";
				        }
				        if (File.Exists(System.IO.Path.Combine(Path, copertina))) {
				            Copertina = System.IO.Path.Combine(Path, copertina);
				        }


				        SwipeDocSeguente = XMLUtils.GetBoolValue(el.Attribute("swipeDocSeguente"));

				        if (el.Attribute("abilitaDocSwipe") == null || XMLUtils.GetBoolValue(el.Attribute("abilitaDocSwipe"))) {
				            SwipeDoc = true;
				        } else {
				            SwipeDoc = false;
				        }


				        PinUscita = XMLUtils.GetStringValue(el.Attribute("pinUscita"));
				        Autoplay = XMLUtils.GetBoolValue(el.Attribute("autoplay"));

				        DataModificaFile = File.GetLastWriteTime(indexFile);
				    }
				} catch (Exception ex) {
					Utils.WriteLog ("Errore anteprima documento " + mb.Name, ex.Message);
				}
				

			} else if (System.IO.File.Exists(path)) {
				// PDF
				var pdfFile = new System.IO.FileInfo (path);
				if (pdfFile.Extension.ToLower () != ".pdf") {
					return;
				}

				try {
					// The file name without extension serves as both ID and Titolo, so same-named
					// PDFs in different folders share an ID.
					ID = System.IO.Path.GetFileNameWithoutExtension (pdfFile.Name);
					IsPDF = true;
					NomeFile = pdfFile.Name;
					Versione = "";
					Script = "";
					Titolo = System.IO.Path.GetFileNameWithoutExtension (pdfFile.Name);
					Autore = "";

					VisioneBarre = false;
					GestioneBarre = true;
					Swipe = true;
					
					AbilitaZoom = true;


					AutoOrients = true;
			
					DataPubblicazione = DateTime.Now;
			
					coloreFondo = Convert.ToInt32("0xFFFFFF", 16);
					RotNumPage = 2;
			
					Path = pdfFile.FullName;

					OS = DocumentOS.All;

					BookPage = DataManager.Get<ISettingsManager>().Settings.BookPage;
				} catch (Exception ex) {
					Utils.WriteLog ("Errore anteprima documento " + pdfFile.Name, ex.Message);
				}
			}
		}


		/// <summary>
		/// Rebuilds Documenti on each call, so repeated calls add no duplicates, and refreshes
		/// SearchText first.
		/// </summary>
		public void LoadDocuments() {
			Documenti = new List<Documento> ();

			SearchText = TestiXmlIsReadable ();

			// CARICA I DOCUMENTI
			if (IsPDF) {
				var doc = new Documento ();
				doc.Path = Path;
				doc.ID = Titolo;
				doc.Titolo = Titolo;
				Documenti.Add (doc);
				return;
			}

			if (Path == null) {
				return;
			}
			var indexFile = System.IO.Path.Combine (Path, "index.xml");


			// With no index file, Documenti stays an empty list rather than null.
			if (!File.Exists (indexFile)) {
				return;
			}

			var xIndex = XDocument.Load (indexFile);
			var el = xIndex.Element ("mb_pubblicazione");
			// A publication root lists its documents, each non-empty path resolved under the
			// folder. Otherwise the folder itself loads as one Documento.
			if (el != null) {

				var docs = from a in el.Descendants ("documento") select a;
				foreach (var docEl in docs) {
					var mbdR = XMLUtils.GetStringValue (docEl.Attribute ("path"));
					if (mbdR != "") {
						var mbd = new Documento (System.IO.Path.Combine (Path, mbdR));
						Documenti.Add (mbd);
					}
				}

			} else {
				var doc = new Documento (Path);
				Documenti.Add (doc);
			}
		}

		/// <summary>
		/// True only when testi.xml loads and holds a textFrame with non-empty text. A missing or
		/// malformed file is logged and gives false, as does any PDF.
		/// </summary>
		public bool TestiXmlIsReadable() {
			if (IsPDF) {
				return false;
			}
			try {
				string testiFile = System.IO.Path.Combine(Path, "testi.xml");
				XDocument xTesti = XDocument.Load(testiFile);

				var textFrames = xTesti.Descendants("textFrame").Where(el => el.Value != "");
				if (textFrames.Count() > 0) {
					return true;
				}
			} catch (Exception ex) {
				Utils.WriteLog ("TestiXmlIsReadable", ex.Message);

			}
			return false;
		}

		/// <summary>
		/// Maps each matching article to {occurrence count, absolute page}, highest count first. A
		/// term of two characters or fewer, or no testi.xml, returns an empty map.
		/// </summary>
		public Dictionary<Articolo, int[]> CercaArticoli(string search) {
			var lista = new Dictionary<Articolo, int[]>();

			string testiFile = System.IO.Path.Combine(Path, "testi.xml");
			if (search.Length > 2 && File.Exists(testiFile)) {
				try {
					XDocument xTesti = XDocument.Load(testiFile);
					var pagineEls = xTesti.Descendants("pagina");
					foreach (XElement pageEl in pagineEls) {
						int count = 0;
						var textFrames = pageEl.Descendants("textFrame");
						foreach (XElement txtEl in textFrames) {
							// Splitting on the lowered term counts non-overlapping,
							// case-insensitive hits: "la bella la" split on "la" gives four
							// pieces, so three hits.
							count += txtEl.Value.ToLower().Split(new string[]{ search.ToLower() }, System.StringSplitOptions.None).Count() - 1;
						}

						if (count > 0) {
							
							var docID  = XMLUtils.GetStringValue (pageEl.Attribute ("idDocumento"));
							
							Documento doc = null;
							// A page without idDocumento belongs to the first document. If
							// Documenti is empty, this index throws and the catch ends the search.
							if (docID == "") {
								doc = Documenti [0];
							} else {
								doc = (from d in Documenti where d.ID == docID select d).FirstOrDefault ();
							}
							// A page naming a document that is not loaded is skipped.
							if (doc == null)
								continue;

							var a = (from art in doc.Articoli where art.Path == XMLUtils.GetStringValue(pageEl.Attribute("percorso")) select art).FirstOrDefault();
							if (a != null) {
								int pageInt;

								// paginaAssoluto gives the page number; when it is missing or not
								// an integer, the article's Index is used.
								bool b =Int32.TryParse(XMLUtils.GetStringValue(pageEl.Attribute("paginaAssoluto")), out pageInt);
								if(b == false) {
									pageInt = a.Index;
								}
								// Add throws if two pages resolve to the same article. The catch
								// then logs and stops scanning, keeping the hits gathered so far.
								lista.Add(a, new[]{count, pageInt});
							}
						}
					}
				} catch (Exception ex) {
					Utils.WriteLog ("Errore lettura file testi.xml", ex.Message);
				}
			}


			if (lista.Count > 0) {
				
				lista = lista.OrderByDescending(x => x.Value[0]).ToDictionary(x => x.Key, x => x.Value);
			}

			return lista;
		}

		/// <summary>
		/// An empty id returns the first document. An unknown id, or an empty list, returns null.
		/// </summary>
		public Documento GetDocumento(string id = "") {
			if (Documenti.Count == 0) {
				return null;
			}
			if (id == "") {
				return Documenti[0];
			}
			return (from d in Documenti where d.ID == id select d).FirstOrDefault ();
		}

		/// <summary>
		/// Walks the documents, subtracting earlier article counts from a zero-based absolute page.
		/// With documents of 4 and 6 articles, page 5 gives the second document, page 1.
		/// </summary>
		public KeyValuePair<string,int> AbsoluteToRelativePage(int page) {
			if (IsPDF) {
				return new KeyValuePair<String, int> (Documenti.First ().ID, page);
			}

			var counter = 0;
			foreach (Documento doc in Documenti) {
				if (page < counter + doc.Articoli.Count) {
					return new KeyValuePair<String, int> (doc.ID, page - counter);
				}
				counter += doc.Articoli.Count;
			}

			// Pages past the end fall back to the first document with the page unchanged.
			return new KeyValuePair<String, int> (Documenti.First ().ID, page);
		}

		/// <summary>
		/// Adds the article counts of each earlier document, so page 1 of the second document above
		/// becomes 5. An unknown or empty ID, or a PDF, returns the page unchanged.
		/// </summary>
		public int RelativeToAbsolutePage(string docID, int page) {
			if (IsPDF) {
				return page;
			}

			var doc = (from d in Documenti where d.ID == docID select d).FirstOrDefault ();

			if (doc == null || doc.ID == "") {
				return page;
			}

			var index = Documenti.IndexOf (doc);
			for (int i = 0; i < index; i++) {
				page += Documenti [i].Articoli.Count;
			}

			return page;
		}
	}

}
