/*
 * Keeps a publication's bookmarks in a bookmarks.xml file under a root/bookmarks element. The file
 * is loaded once in the constructor and the whole document is saved after every change. An entry
 * belongs to the publication when its pubblicazione attribute matches the ID or, lacking that, its
 * documento attribute with ".mbp" removed does. A page matches on paginaAssoluto when present,
 * else pagina. AddBookmark checks GetBookmarkByPage first, so it never adds a second entry for a
 * page that already matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace TorroVel
{
    public class BookmarksManager
    {
        private XDocument _XmlDoc;
        private string _XFilePath;
        private Pubblicazione _Pubblicazione;

        public BookmarksManager(Pubblicazione pub)
        {
            this._Pubblicazione = pub;
            if (_Pubblicazione.IsPDF)
            {
                // Combining with ".." points at the notes folder's parent without resolving it, so
                // every PDF publication shares this one file and the ID filter separates their
                // entries.
                var path = Path.Combine(DataManager.Get<ISettingsManager>().Settings.NotePath, "..");
                _XFilePath = Path.Combine(path, "bookmarks.xml");
            }
            else
            {
                _XFilePath = Path.Combine(_Pubblicazione.Path, "bookmarks.xml");
            }

            if (File.Exists(_XFilePath)) {
                _XmlDoc = XDocument.Load(_XFilePath);
            }
            else
            {
                // A missing file is created at once with an empty bookmarks element, so later
                // queries and AddBookmark's First() find the container.
                _XmlDoc = new XDocument();
                XElement root = new XElement("root");
                root.Add(new XElement("bookmarks"));
                _XmlDoc.Add(root);
                _XmlDoc.Save(_XFilePath);
            }
        }

        public List<Bookmark> GetBookMarks()
        {
            // The ordering parses page numbers with int.Parse, so a non-numeric value throws when
            // the list is enumerated; an entry with neither pubblicazione nor documento also
            // throws.
            var bks = from b in _XmlDoc.Descendants("bookmark")
                        where (b.Attribute("pubblicazione") != null ?
                              b.Attribute("pubblicazione").Value :
                              b.Attribute("documento").Value.Replace(".mbp", "")) == _Pubblicazione.ID
                        orderby (b.Attribute("paginaAssoluto") != null && b.Attribute("paginaAssoluto").Value != ""  ? 
                                 int.Parse(b.Attribute("paginaAssoluto").Value) : 
                                 int.Parse(b.Attribute("pagina").Value))
                        select b;

            List<Bookmark> list = new List<Bookmark>();
            foreach (var el in bks)
            {
                var bookmark = new Bookmark(el);
                list.Add(bookmark);
            }

            return list;
        }

        public Bookmark GetBookmarkByPage(int page)
        {
            // The page is compared as text, so a stored "07" does not match page 7.
            var bks = from b in _XmlDoc.Descendants("bookmark")
                      where ((b.Attribute("paginaAssoluto") != null ? b.Attribute("paginaAssoluto").Value : b.Attribute("pagina").Value) == page.ToString()) &&
                      ((b.Attribute("pubblicazione") != null ? b.Attribute("pubblicazione").Value : b.Attribute("documento").Value.Replace(".mbp", "")) 
                        == _Pubblicazione.ID)
                        select b;

            if (bks.Count() == 0)
                return null;

            var book = new Bookmark(bks.First());

            return book;
        }

        public bool AddBookmark(Bookmark book) 
        {
            // Existence is checked on the absolute page number, which is also what the new entry's
            // paginaAssoluto receives.
            var exist = GetBookmarkByPage(book.PaginaAbs);
            if (exist == null)
            {
                XElement bk = new XElement("bookmark");
                bk.Add(new XAttribute("pubblicazione", book.Pubblicazione));
                bk.Add(new XAttribute("documento", book.Documento));
                bk.Add(new XAttribute("titolo", book.Titolo));
                bk.Add(new XAttribute("pagina", book.Pagina));
                bk.Add(new XAttribute("paginaAssoluto", book.PaginaAbs));
                _XmlDoc.Descendants("bookmarks").First().Add(bk);
                _XmlDoc.Save(_XFilePath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other queries, this one matches on the relative pagina and on documento, and
        /// accepts entries lacking pubblicazione. Only the title of the first match is changed.
        /// </summary>
        public bool EditBookMark(Bookmark book)
        {
            var bks = from b in _XmlDoc.Descendants("bookmark")
                      where ((b.Attribute("pagina").Value) == book.Pagina.ToString()) 
                      && (b.Attribute("documento").Value.Replace(".mbp", "")) == book.Documento 
                      && (b.Attribute("pubblicazione") == null || (b.Attribute("pubblicazione").Value) == book.Pubblicazione)
                      select b;

            if (bks.Count() == 0)
                return false;

            var xbook = bks.First();
            xbook.Attribute("titolo").Value = book.Titolo;

            _XmlDoc.Save(_XFilePath);
            return true;
        }

        /// <summary>
        /// Removes every matching entry, not just the first; ToList takes a snapshot so removing
        /// nodes does not disturb the lazy Descendants walk.
        /// </summary>
        public bool DeleteBookmark(int page)
        {
            var bks = from b in _XmlDoc.Descendants("bookmark")
                      where ((b.Attribute("paginaAssoluto") != null ? b.Attribute("paginaAssoluto").Value : b.Attribute("pagina").Value) == page.ToString()) &&
                      ((b.Attribute("pubblicazione") != null ? b.Attribute("pubblicazione").Value : b.Attribute("documento").Value.Replace(".mbp", ""))
                        == _Pubblicazione.ID)
                      select b;

            if (bks.Count() == 0)
                return false;

            foreach (var xbook in bks.ToList())
            {
                xbook.Remove();
            }

            _XmlDoc.Save(_XFilePath);
            return true;
        }
    }
}
