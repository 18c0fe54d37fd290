/*
 * Finds publications on disk and ranks them. Each .mbp directory, and each PDF file when the
 * ReadPdf setting is on, becomes a Pubblicazione, found either under the settings document path or
 * under a given folder. Search builds on the recursive listing and scores titles and keywords.xml
 * entries. DeleteForSingle uses the top-level listing to remove publications and their note files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
	public static class PubblicazioniManager
	{
		/// <summary>
		/// Builds a Pubblicazione for each .mbp directory at any depth under the document path,
		/// stopping at the first one whose ID matches. Returns null when none matches.
		/// </summary>
		public static Pubblicazione GetPublicationByID(string pubID)
		{
			DirectoryInfo dInf = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);
			foreach (DirectoryInfo dir in dInf.GetDirectories("*.mbp", SearchOption.AllDirectories))
			{
				var pub = new Pubblicazione(dir.FullName);
				if (pub.ID == pubID)
				{
					return pub;
				}
			}

			return null;
		}

		public static List<Pubblicazione> GetPubblicazioni(string path = "", int order = 0, bool recursive = false) //0: Titolo, 1: Data, 2: Autore, 3: data Scadenza
		{
			var pubList = new List<Pubblicazione>();
			var basePath = DataManager.Get<ISettingsManager>().Settings.DocPath;

			DirectoryInfo dInf;
			if (path == "")
			{
				dInf = new DirectoryInfo(basePath);
			}
			else
			{
				dInf = new DirectoryInfo(path);
			}

			// A missing folder gives an empty list rather than an exception.
			if (!Directory.Exists(dInf.FullName))
			{
				return new List<Pubblicazione>();
			}

			DirectoryInfo[] dirs = null;
			if (recursive)
			{
				dirs = FileSystemManager.GetDirectories(basePath);
			}
			else
			{
				dirs = dInf.GetDirectories("*.mbp", SearchOption.TopDirectoryOnly);
			}

			foreach (DirectoryInfo dir in dirs)
			{
				var pub = new Pubblicazione(dir.FullName);
				pubList.Add(pub);
			}

			if (DataManager.Get<ISettingsManager>().Settings.ReadPdf)
			{
				FileInfo[] files = new FileInfo[0];
				if (recursive)
				{
					files = FileSystemManager.GetPdfFiles(basePath);
				}
				else
				{
					files = dInf.GetFiles("*.pdf", SearchOption.TopDirectoryOnly);
				}

				foreach (FileInfo file in files)
				{
					var pub = new Pubblicazione(file.FullName);
					pubList.Add(pub);
				}
			}

			switch (order)
			{
				case 1: //Data
					return pubList.OrderByDescending(d => d.DataPubblicazione).ToList();
				case 2: //Autore
					return pubList.OrderBy(d => d.Autore).ToList();
				case 3: //Scadenza
					return pubList.OrderBy(d => d.DataScadenza).ToList();
				case 0: //Titolo
				default:
					return pubList.OrderBy(d => d.Titolo).ToList();
			}
		}

		public static List<Pubblicazione> SearchPubblicazioni(string search)
		{
			int weightTitleFull = 7;
			int weightTitleWord = 3;
			int weightKeyWord = 2;
			int weightTitleContainsWord = 1;

			Dictionary<Pubblicazione, int> results = new Dictionary<Pubblicazione, int>();

			// An empty or whitespace-only string returns at once.
			if (search.Trim().Length == 0)
			{
				return new List<Pubblicazione>();
			}

			// Splitting on an empty separator array splits on any whitespace. The search text is
			// then rebuilt with single spaces, so "Storia   Roma" is compared as the phrase
			// "storia roma".
			var words = search.ToLower().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

			var pubs = GetPubblicazioni("", 0, true);
			search = string.Join(" ", words);
			foreach (var pub in pubs)
			{
				int weight = 0;

				// Example with the words storia and roma. The title "Storia di Roma" lacks the
				// phrase, so each exact title word adds 3, for 6. The title "La storia romana"
				// gets 3 for storia and 1 for roma inside romana, for 4. A matching keywords.xml
				// key adds 2 per word.
				if (pub.Titolo.ToLower().Contains(search))
				{
					weight += weightTitleFull;
				}
				else
				{
					var titleWords = pub.Titolo.ToLower().Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
					foreach (var word in words)
					{
						if (titleWords.Contains(word))
						{
							weight += weightTitleWord;
						}
						else if (pub.Titolo.ToLower().Contains(word) && word.Length > 2)
						{
							weight += weightTitleContainsWord;
						}
					}
				}

				var keywordsPath = Path.Combine(pub.Path, "keywords.xml");
				if (File.Exists(keywordsPath))
				{
					var doc = XDocument.Load(keywordsPath);
					foreach (var word in words)
					{
						var nodes = doc.Descendants("key").Where(n => n.Value.ToLower() == word);
						if (nodes != null && nodes.Count() > 0)
						{
							weight += weightKeyWord;
						}
					}
				}

				// Publications scoring zero are left out. Equal scores are then ordered by title.
				if (weight > 0)
				{
					results.Add(pub, weight);
				}
			}

			var orderedResult = results.OrderByDescending(x => x.Value).ThenBy(y => y.Key.Titolo);
			List<Pubblicazione> pubResult = new List<Pubblicazione>();
			foreach (var pubkey in orderedResult)
			{
				pubResult.Add(pubkey.Key);
			}

			return pubResult;
		}

		public static bool DeleteForSingle(string id)
		{
			// Uses only the top-level listing under the document path. Every publication whose ID
			// differs from id is deleted, and its note XML is removed only when that deletion
			// reports success.
			var pubList = PubblicazioniManager.GetPubblicazioni();

			try
			{
				foreach (var pub in pubList)
				{
					if (pub.ID != id)
					{
						var result = FileSystemManager.Delete(pub);
						if (result)
						{
							var noteXml = Path.Combine(DataManager.Get<ISettingsManager>().Settings.NotePath, pub.ID + ".xml");
							if (File.Exists(noteXml))
							{
								FileSystemManager.Delete(noteXml);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The first exception stops the loop, so publications already deleted stay deleted
				// and false is returned.
				Utils.WriteLog("Errore DeleteForSingle " + id, ex.Message);
				return false;
			}

			return true;
		}

	}
}
