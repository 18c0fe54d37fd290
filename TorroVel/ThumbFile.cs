/*
 * Builds a publication summary from a path. A folder with an index.xml is read for ID, title,
 * dates, author, platform and version. A .pdf file gets its name as ID and title and the current
 * time as publication date. Any other path, or a folder without index.xml, leaves the defaults;
 * reading errors are logged, and the object keeps whatever was set before the failure.
 */
using System;
using System.IO;
using System.Xml.Linq;
using TorroVel;

namespace TorroVel
{
	public class ThumbFile
	{
		public string ID { get; set; }

		public string NomeFile { get; set; }

		public string Titolo { get; set; }

		public bool IsPDF { get; set;}

		public DateTime DataPubblicazione { get; set; } 

		public DateTime DataScadenza { get; set; } 

		public string Autore { get; set; }

		public string Path { get; set; }

		public DocumentOS OS { get; set; } 

		public int Major { get; set; } 

		public int Minor { get; set; } 

		/// <summary>
		/// Both dates start at MinValue, the same value used below when no expiry is encoded.
		/// </summary>
		public ThumbFile()
		{
			DataPubblicazione = DateTime.MinValue;
			DataScadenza = DateTime.MinValue;
		}

		public ThumbFile(string path)
		{
			if(Directory.Exists(path))
			{
				DirectoryInfo di = new DirectoryInfo (path);

				try{
					string xpath = System.IO.Path.Combine(di.FullName, "index.xml");
					if (File.Exists (xpath)) {
						XDocument doc = XDocument.Load (xpath);
						XElement root = doc.Element ("mb_documento");
						IsPDF = false; 
						ID = root.Attribute ("idPubblicazione").Value;
						NomeFile = di.Name;
						Titolo = root.Element ("titolo").Value;
						DataPubblicazione = XMLUtils.GetDateTimeValue (root.Attribute ("dataPubblicazione"));

						if(XMLUtils.GetStringValue (root.Attribute ("c1")) != "" 
							&& XMLUtils.GetStringValue (root.Attribute ("c2")) != "" 
							&& XMLUtils.GetStringValue (root.Attribute ("c3")) != "" )
						{
							// Each of c1, c2 and c3 gives the code point of its first character
							// minus 64, and the year adds a further 2010. A first character with
							// code point 67 gives day 3, and code point 70 in c3 gives year 2016.
							int day = Char.ConvertToUtf32 (XMLUtils.GetStringValue (root.Attribute ("c1")), 0) - 64;
							int month = Char.ConvertToUtf32 (XMLUtils.GetStringValue (root.Attribute ("c2")), 0) - 64;
							int year = Char.ConvertToUtf32 (XMLUtils.GetStringValue (root.Attribute ("c3")), 0) + 2010 - 64;

							// A day past the month's end is clamped to its last day, as in
							// Pubblicazione. Other characters outside the valid day or month range
							// make this constructor throw, and the catch below logs the error.
							DataScadenza = new DateTime (year, month, Math.Min (day, DateTime.DaysInMonth (year, month)));
						}
						else
						{
							DataScadenza = DateTime.MinValue; 
						}

						Autore = root.Attribute ("autore").Value;
						Path = di.FullName;
						OS = (DocumentOS)XMLUtils.GetIntValue (root.Attribute ("os"));
						Major = XMLUtils.GetIntValue (root.Attribute ("major"));
						Minor = XMLUtils.GetIntValue (root.Attribute ("minor"));
					}
				}
				catch(Exception ex)
				{
					Utils.WriteLog("Errore anteprima documento " + di.Name, ex.Message);
				}
			}
			else if(File.Exists(path))
			{
				FileInfo fi = new FileInfo (path);
				// Only .pdf files, in any letter case, are accepted; any other file returns with
				// every property at its default.
				if (fi.Extension.ToLower () != ".pdf")
					return;
				try{
					IsPDF = true;
					ID = System.IO.Path.GetFileNameWithoutExtension (fi.Name);
					NomeFile = fi.Name;
					Titolo = System.IO.Path.GetFileNameWithoutExtension (fi.Name);
					DataPubblicazione = DateTime.Now;
					Autore = "";
					Path = fi.FullName;
					OS = DocumentOS.All;
				}
				catch(Exception ex)
				{
					Utils.WriteLog("Errore anteprima documento " + fi.Name, ex.Message);
				}
			}
			
		}

		public String LocalPath{
			get{

				String doc_path = DataManager.Get<ISettingsManager> ().Settings.DocPath;               
				DirectoryInfo info = new DirectoryInfo (doc_path);       
				// Removes the documents root from the full path and trims slashes, so /docs/a/b
				// under root /docs becomes a/b.
				string local_path = Path.Replace (info.FullName, "");
				local_path = local_path.Trim ('/');
                return local_path;
            }
        }
	}
}
