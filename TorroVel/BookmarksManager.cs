/*
 * Keeps a publication's bookmarks in an XML file. The constructor loads the file, or creates it
 * with an empty root/bookmarks skeleton, and each successful change saves the whole document. A
 * PDF uses a bookmarks.xml one folder above the note path, and other publications use one inside
 * their own folder, so a file can hold entries of several publications. Queries therefore match
 * the pubblicazione attribute against the publication ID, or the document name without .mbp when
 * that attribute is absent.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using TorroVel;
using System.IO;
using System.Linq;

namespace TorroVel
{
	public class BookmarksManager
	{
		private XDocument _XmlDoc = null;
		private string _XFilePath = "";
		private Pubblicazione _Pubblicazione = null;


		public BookmarksManager (Pubblicazione pub)
		{
			_Pubblicazione = pub;

			if(_Pubblicazione.IsPDF)
			{
				string path = Path.Combine (DataManager.Get<ISettingsManager> ().Settings.NotePath,"..");
				_XFilePath =  Path.Combine (path,"bookmarks.xml");
			}
			else
			{
				_XFilePath =  Path.Combine (_Pubblicazione.Path,"bookmarks.xml");
			}

			if (File.Exists (_XFilePath)) {
				_XmlDoc = XDocument.Load (_XFilePath);
			} else {
				_XmlDoc = new XDocument ();
				XElement root = new XElement ("root");					   
				root.Add (new XElement ("bookmarks"));
				_XmlDoc.Add (root);
				_XmlDoc.Save (_XFilePath);
			}
		}


		public List<Bookmark> GetBookMarks()
		{
			List<Bookmark> bookmarks = new List<Bookmark> ();
			var query = from b in _XmlDoc.Descendants ("bookmark") 
			            where (b.Attribute("pubblicazione") != null ? b.Attribute("pubblicazione").Value : b.Attribute("documento").Value.Replace(".mbp", "")) == _Pubblicazione.ID
			            orderby (b.Attribute ("paginaAssoluto") != null && b.Attribute ("paginaAssoluto").Value != "" ? int.Parse (b.Attribute ("paginaAssoluto").Value) : int.Parse (b.Attribute ("pagina").Value))
			            select b;
			foreach (var node in query) {
				Bookmark book = new Bookmark (node);
				bookmarks.Add (book);
			}
			return bookmarks;
		}

		public Bookmark GetBookmarkByPage(int page)
		{
			// Compares the page as text with paginaAssoluto, or with pagina when that attribute is
			// absent, so callers pass the absolute page number.
			var query = from n in _XmlDoc.Descendants ("bookmark") where (n.Attribute("paginaAssoluto") != null ? n.Attribute("paginaAssoluto").Value : n.Attribute ("pagina").Value) == page.ToString () && (n.Attribute("pubblicazione") != null ? n.Attribute("pubblicazione").Value : n.Attribute("documento").Value.Replace(".mbp", "")) == _Pubblicazione.ID select n;
			if (query.Count () == 0)
				return null;
			Bookmark book = new Bookmark (query.First ());
			return book;
		}

		public bool AddBookmark(Bookmark book)
		{
			// A page already marked for this publication is refused with false, so this method
			// keeps at most one bookmark per page.
			if (GetBookmarkByPage (book.PaginaAbs) == null) {
				var xelem = new XElement ("bookmark");
				xelem.Add (new XAttribute ("pubblicazione", book.Pubblicazione));
				xelem.Add (new XAttribute ("documento", book.Documento));
				xelem.Add (new XAttribute ("titolo", book.Titolo));
				xelem.Add (new XAttribute ("pagina", book.Pagina));
				xelem.Add (new XAttribute ("paginaAssoluto",book.PaginaAbs));
				// Appends to the first bookmarks element, which the constructor creates for a new
				// file.
				_XmlDoc.Descendants ("bookmarks").First ().Add (xelem);
				_XmlDoc.Save (_XFilePath);
				return true;
			}
			return false;
		}

		public bool EditBookMark(Bookmark book)
		{
			// Unlike the other lookups, this one matches by relative page and document and also
			// accepts an entry with no pubblicazione attribute; only the first match's title
			// changes.
			var query = from b in _XmlDoc.Descendants ("bookmark") where 
			b.Attribute("pagina").Value == book.Pagina.ToString() 
			&& b.Attribute("documento").Value.Replace(".mbp", "") == book.Documento  
			&& (b.Attribute("pubblicazione") == null || b.Attribute("pubblicazione").Value == book.Pubblicazione)
			select b;

			if (query.Count () == 0)
				return false;
			
			XElement bNode = query.First ();
			bNode.Attribute ("titolo").Value = book.Titolo;
			_XmlDoc.Save (_XFilePath);
			return true;
		}

		public bool DeleteBookmark(int page)
		{
			var query = from b in _XmlDoc.Descendants ("bookmark") 
				where (b.Attribute ("paginaAssoluto") != null ? 
						b.Attribute ("paginaAssoluto").Value : 
						b.Attribute ("pagina").Value) == page.ToString () 
					&& (b.Attribute ("pubblicazione") != null ? 
						b.Attribute ("pubblicazione").Value : 
						b.Attribute ("documento").Value.Replace(".mbp", "")) == _Pubblicazione.ID  
				select b;
			
			if (query.Count () == 0)
				return false;
		
			// The matches are copied to a list first because removing elements while the lazy
			// query walks the tree would disturb it; every match, duplicates included, is removed.
			List<XElement> items = query.ToList ();
			foreach (var item in items) {
				item.Remove ();
			}
			_XmlDoc.Save (_XFilePath);
			return true;
		}
	}
}
