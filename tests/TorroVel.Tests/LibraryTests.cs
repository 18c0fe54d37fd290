/*
 * Tests of listing, searching and reading publications in the folders TestHost makes. They cover
 * the ordering modes, recursion, the PDF switch, lookup by id, the folder queries and the expiry
 * date read from a package's index.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// DocPath holds A.mbp (Beta), B.mbp (Alfa), X.pdf, and sub/ with C.mbp and Y.pdf.
        /// </summary>
        private static string Library()
        {
            TestHost.NewFolders();
            string docs = TestHost.Settings.DocPath;
            TestHost.WritePub(docs, "A.mbp", TestHost.PubIndex("A", "Beta", "2023-05-01", new XAttribute("autore", "Zeno"),
                new XAttribute("c1", "A"), new XAttribute("c2", "A"), new XAttribute("c3", "O")));
            TestHost.WritePub(docs, "B.mbp", TestHost.PubIndex("B", "Alfa", "2024-05-01", new XAttribute("autore", "Bruno"),
                new XAttribute("c1", "A"), new XAttribute("c2", "A"), new XAttribute("c3", "P")));
            File.WriteAllText(Path.Combine(docs, "X.pdf"), "%PDF");
            // A PDF inside a package folder; the recursive listing below does not show it.
            File.WriteAllText(Path.Combine(docs, "A.mbp", "inside.pdf"), "%PDF");
            TestHost.WritePub(Path.Combine(docs, "sub"), "C.mbp", TestHost.PubIndex("C", "Gamma"));
            File.WriteAllText(Path.Combine(docs, "sub", "Y.pdf"), "%PDF");
            return docs;
        }

        [Fact]
        public void ListingOrdersFiltersAndFindsNestedPublications()
        {
            string docs = Library();
            string Titles(int order, bool recursive = false) => string.Join(",", PubblicazioniManager.GetPubblicazioni("", order, recursive).Select(p => p.Titolo));

            // Order 0 sorts by title.
            Assert.Equal("Alfa,Beta,X", Titles(0));
            // Order 1 puts Alfa, published 2024, before Beta, published 2023.
            Assert.Equal("X,Alfa,Beta", Titles(1));
            // Order 2 sorts by author. The PDF has no author, so its title is printed instead, and
            // it comes first.
            Assert.Equal("X,Bruno,Zeno", string.Join(",", PubblicazioniManager.GetPubblicazioni("", 2).Select(p => p.Autore == "" ? p.Titolo : p.Autore)));
            Assert.Equal("X,Beta,Alfa", Titles(3));
            // Recursion adds C and Y.pdf from sub, but not inside.pdf.
            Assert.Equal("Alfa,Beta,Gamma,X,Y", Titles(0, true));
            // Starting from sub lists only that subtree.
            Assert.Equal("Gamma,Y", string.Join(",", PubblicazioniManager.GetPubblicazioni(Path.Combine(docs, "sub"), 0, true).Select(p => p.Titolo)));
            try
            {
                TestHost.Settings.ReadPdf = false;
                Assert.Equal("Alfa,Beta", Titles(0));
            }
            finally
            {
                // The settings are shared by all tests, so the switch is put back even when the
                // assertion fails.
                TestHost.Settings.ReadPdf = true;
            }

            // Found although C sits in a subfolder.
            Assert.Equal("Gamma", PubblicazioniManager.GetPublicationByID("C").Titolo);
            Assert.Null(PubblicazioniManager.GetPublicationByID("nope"));

            // The top folder holds four entries: A.mbp, B.mbp, X.pdf and sub.
            Assert.Equal(4, FileSystemManager.ElemetsInBaseDir);
            Directory.CreateDirectory(Path.Combine(docs, "tool.app"));
            // Package folders and the tool.app folder are left out, so only sub counts as a
            // folder.
            Assert.Equal("sub", FileSystemManager.GetFolders("").Single().Name);
            // Package folders are found at every depth.
            Assert.Equal(new[] { "A.mbp", "B.mbp", "C.mbp" }, FileSystemManager.GetDirectories(docs).Select(d => d.Name).OrderBy(n => n));
            Assert.Equal(new[] { "X.pdf", "Y.pdf" }, FileSystemManager.GetPdfFiles(docs).Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void SearchScoresTitlesAndKeywords()
        {
            TestHost.NewFolders();
            string docs = TestHost.Settings.DocPath;
            TestHost.WritePub(docs, "M1.mbp", TestHost.PubIndex("M1", "Mare d'inverno"));
            TestHost.WritePub(docs, "M2.mbp", TestHost.PubIndex("M2", "Mare"));
            string m3 = TestHost.WritePub(docs, "M3.mbp", TestHost.PubIndex("M3", "Marea alta"));
            new XDocument(new XElement("keywords", new XElement("key", "Vela"))).Save(Path.Combine(m3, "keywords.xml"));
            string Search(string q) => string.Join(",", PubblicazioniManager.SearchPubblicazioni(q).Select(p => p.ID));

            // The exact title Mare ranks first, then the title that starts with mare, then Marea,
            // which only contains it.
            Assert.Equal("M2,M1,M3", Search("mare"));
            // The double space still gives two words. M3 matches both of them, through Alta and
            // Marea.
            Assert.Equal("M3,M2,M1", Search("alta  mare"));
            // Vela appears only in M3's keywords.xml.
            Assert.Equal("M3", Search("vela"));
            Assert.Equal("", Search("monti"));
            Assert.Equal("", Search(""));
        }

        [Fact]
        public void ThumbFileReadsAFolderAndAPdf()
        {
            TestHost.NewFolders();
            string docs = TestHost.Settings.DocPath;
            string path = TestHost.WritePub(docs, "T.mbp", new XElement("mb_documento", new XAttribute("idPubblicazione", "T"),
                new XAttribute("autore", "Ada"), new XAttribute("dataPubblicazione", "2024-02-01"),
                new XAttribute("c1", "C"), new XAttribute("c2", "E"), new XAttribute("c3", "F"), new XElement("titolo", "Thumb")));
            var thumb = new ThumbFile(path);
            Assert.Equal(("T", "Thumb", "Ada"), (thumb.ID, thumb.Titolo, thumb.Autore));
            // The letters are read as positions in the alphabet: c1 C is day 3, c2 E is month 5,
            // and c3 F is year 2010 + 6.
            Assert.Equal(new DateTime(2016, 5, 3), thumb.DataScadenza);
            Assert.Equal("T.mbp", thumb.LocalPath);
            string late = TestHost.WritePub(docs, "L.mbp", new XElement("mb_documento", new XAttribute("idPubblicazione", "L"),
                new XAttribute("autore", "Ada"), new XAttribute("c1", "_"), new XAttribute("c2", "D"), new XAttribute("c3", "F"), new XElement("titolo", "Tardi")));
            // c1 "_" gives day 31, which is cut to April's last day, 30.
            Assert.Equal(new DateTime(2016, 4, 30), new ThumbFile(late).DataScadenza);

            File.WriteAllText(Path.Combine(docs, "Z.pdf"), "%PDF");
            var pdf = new ThumbFile(Path.Combine(docs, "Z.pdf"));
            Assert.True(pdf.IsPDF);
            // A PDF's title is its file name without the extension.
            Assert.Equal("Z", pdf.Titolo);
        }
    }
}
