/*
 * Finds publications on disk and builds a Pubblicazione for each. Candidates are folders ending in
 * .mbp and, when the ReadPdf setting is on, PDF files, taken from one folder level or the whole
 * tree. Lookup by ID, scored search and deletion are built on these scans, and every scan parses
 * each candidate's index.xml again.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Xml.Linq;

namespace TorroVel
{
	public static class PubblicazioniManager
	{
		/// <summary>
		/// Scans every .mbp folder below DocPath and returns the first whose ID matches, or null;
		/// PDFs are not considered.
		/// </summary>
		public static Pubblicazione GetPublicationByID(string pubID) {
			// CARICA LE PUBBLICAZIONI
			string docPath = DataManager.Get<ISettingsManager>().Settings.DocPath;

			System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(docPath);
			System.IO.DirectoryInfo[] subdirs = directory.GetDirectories("*.mbp", System.IO.SearchOption.AllDirectories);


			foreach (System.IO.DirectoryInfo subdir in subdirs) {
				var p = new Pubblicazione (subdir.FullName);		
				if (p.ID == pubID) {
					return p;
				}
			}
			return null;
		}
		/// <summary>
		/// With recursive set, the folders and PDFs are collected from the whole tree under the
		/// given folder (DocPath when path is empty).
		/// </summary>
		public static List<Pubblicazione> GetPubblicazioni(string path = "", int order = 0, bool recursive = false) {
			var pubblicazioni = new List<Pubblicazione>();

			// CARICA LE PUBBLICAZIONI
			string docPath = DataManager.Get<ISettingsManager>().Settings.DocPath;
			
			System.IO.DirectoryInfo directory;
			if (path == "") {
				// CERCA SOLO QUELLE DELLA ROOT (NO SOTTOCARTELLE)            
				directory = new System.IO.DirectoryInfo(docPath);
			} else {
				directory = new System.IO.DirectoryInfo(path);
			}
			// A folder that does not exist gives an empty list.
			if (!System.IO.Directory.Exists(directory.FullName)) {
				return new List<Pubblicazione>();
			}
			System.IO.DirectoryInfo[] subdirs = null;
			if (recursive) {
				subdirs = FileSystemManager.GetDirectories(directory.FullName);
			} else {
				subdirs = directory.GetDirectories("*.mbp", System.IO.SearchOption.TopDirectoryOnly);

			}

			foreach (System.IO.DirectoryInfo subdir in subdirs) {
				var p = new Pubblicazione (subdir.FullName);
				pubblicazioni.Add (p);
			}
			
			
			// CARICA EVENTUALI PDF
			if (DataManager.Get<ISettingsManager>().Settings.ReadPdf) {
				FileInfo[] pdfFiles = new FileInfo[0];

				if (recursive) {
					pdfFiles = FileSystemManager.GetPdfFiles (directory.FullName);
				} else {
					pdfFiles = directory.GetFiles("*.pdf", System.IO.SearchOption.TopDirectoryOnly);
				}
				
				foreach (System.IO.FileInfo pdfFile in pdfFiles) {
					var p = new Pubblicazione (pdfFile.FullName);
					pubblicazioni.Add (p);
				}
			}

			
			
			// ORDINAMENTO PUBBLICAZIONI
			List<Pubblicazione> lista;
			// Order 1 puts the newest publication date first, 2 sorts by author, and 3 sorts by
			// expiry with unset expiry (MinValue) first. Any other value sorts by title.
			switch (order) {
				// PER DATA PUBBLICAZIONE
				case 1:
					lista = pubblicazioni.OrderByDescending(d => d.DataPubblicazione).ToList();
					break;
				// PER AUTORE
				case 2:
					lista = pubblicazioni.OrderBy(d => d.Autore).ToList();
					break;
				// PER SCADENZA
				case 3:
					lista = pubblicazioni.OrderBy(d => d.DataScadenza).ToList();
					break;
				// PER TITOLO
				default:
					lista = pubblicazioni.OrderBy(d => d.Titolo).ToList();
					break;
			}

			return lista;
		}

		/// <summary>
		/// Scores each publication in the whole tree. The full phrase inside the title earns 7.
		/// Otherwise each word earns 3 as a whole title word, or 1 as a title substring longer than
		/// two characters. Each word matching a key in keywords.xml earns 2.
		/// </summary>
		public static List<Pubblicazione> SearchPubblicazioni(string search) {
			int titoloTotalvalue = 7;
			int titoloWordValue = 3;
			int keyWordValue = 2;
			int titoloLikeValue = 1;


			var scores = new Dictionary<Pubblicazione, int>();
			
			if (search.Trim().Length == 0) {
				return new List<Pubblicazione>();
			}

			// An empty separator array splits on whitespace. Rejoining with single spaces lets
			// "mare   blu" match a title containing "mare blu".
			string[] searchWords = search.ToLower().Split(new char[0],System.StringSplitOptions.RemoveEmptyEntries);

			var lista = PubblicazioniManager.GetPubblicazioni("",0,true);

			search = string.Join(" ", searchWords);

			foreach (Pubblicazione pub in lista) {
				int points = 0;
				// PER TITOLO VALORE TITOLO TOTALE
				if (pub.Titolo.ToLower().Contains(search)) {
					points += titoloTotalvalue;
				} else {
					// PER TITOLO VALORE PAROLE
					string[] titoloWords = pub.Titolo.ToLower().Split(new char[0], System.StringSplitOptions.RemoveEmptyEntries);

					foreach (string word in searchWords) {
						if (titoloWords.Contains(word)) {
							points += titoloWordValue;
						} else if (pub.Titolo.ToLower().Contains(word) && word.Length > 2) {
							points += titoloLikeValue;
						}
					}
				}

				// PER KEYWORDS
				string keywordsFile = System.IO.Path.Combine(pub.Path, "keywords.xml");
				// For a PDF, Path is the file itself, so no keywords file is found under it.
				if (File.Exists(keywordsFile)) {
					XDocument xKeywords = XDocument.Load(keywordsFile);

					foreach (string word in searchWords) {
						var wordEl = xKeywords.Descendants("key").Where(n => n.Value.ToLower() == word);

						if (wordEl != null && wordEl.Count() > 0) {
							points += keyWordValue;
						}
					}
					
				}

				// Zero scores are dropped, and the rest sort by score, then title. Example: "mare
				// blu" on title "Il mare" scores 3 for "mare", plus 2 if "blu" is a keyword.
				if (points > 0) {
					scores.Add(pub, points);
				}
			}

			var newlist = scores.OrderByDescending(x => x.Value).ThenBy(y => y.Key.Titolo);


			var result = new List<Pubblicazione>();
			foreach (KeyValuePair<Pubblicazione, int> pub in newlist) {
				result.Add(pub.Key);
			}

			return result;
		}


		/// <summary>
		/// Deletes every root-level publication whose ID differs from id, plus each deleted one's
		/// NotePath/ID.xml note file. An exception stops the loop and returns false, and deletions
		/// already done stay.
		/// </summary>
		public static bool DeleteForSingle(string id) {
			// DELETE PER SOLO DOCUMENTO
			var pubs = PubblicazioniManager.GetPubblicazioni ();
			try {
				foreach (var pub in pubs) {			
					if (pub.ID != id) {
						if (FileSystemManager.Delete (pub)) {
							var notesPath = System.IO.Path.Combine (DataManager.Get<ISettingsManager>().Settings.NotePath, pub.ID + ".xml");
							if (File.Exists (notesPath)) {
								FileSystemManager.Delete (notesPath);
							}
						}
					}
				}
			} catch (Exception ex) {
				Utils.WriteLog ("Errore DeleteForSingle " + id, ex.Message);
				return false;
			}
			return true;
		}
	}
}
