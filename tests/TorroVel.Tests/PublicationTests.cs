/*
 * Checks how a Pubblicazione reads its metadata, either from a folder's index.xml or from a bare
 * PDF. It also checks which inputs leave it unloaded with a null ID. The expected sizes, dates and
 * expiry follow from the index built by TestHost.PubIndex and from the c1 to c3 attributes passed
 * to it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class PublicationTests
    {
        [Fact]
        public void OpeningAFolderReadsItsIndexAndAPdfItsFileName()
        {
            string root = TestHost.NewFolders();
            var index = TestHost.PubIndex("P1", "Rivista", "2024-01-15", new XAttribute("c1", "C"), new XAttribute("c2", "E"), new XAttribute("c3", "F"));
            string path = TestHost.WritePub(TestHost.Settings.DocPath, "P1.mbp", index);
            File.WriteAllText(Path.Combine(path, "copertina.jpg"), "jpg");

            var pub = new Pubblicazione(path);
            Assert.Equal("P1", pub.ID);
            Assert.Equal("Rivista", pub.Titolo);
            Assert.Equal(768, pub.Larghezza);
            Assert.Equal(1024, pub.Altezza);
            Assert.Equal(new DateTime(2024, 1, 15), pub.DataPubblicazione);
            Assert.Equal(new DateTime(2016, 5, 3), pub.DataScadenza);
            // The cover becomes a full path because copertina.jpg exists in the folder.
            Assert.Equal(Path.Combine(path, "copertina.jpg"), pub.Copertina);
            Assert.True(pub.BookPage);
            // LocalPath is relative to DocPath.
            Assert.Equal("P1.mbp", pub.LocalPath);

            string pdf = Path.Combine(root, "Catalogo.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            var pdfPub = new Pubblicazione(pdf);
            Assert.True(pdfPub.IsPDF);
            // A PDF is flagged as such and titled with its file name minus the extension.
            Assert.Equal("Catalogo", pdfPub.Titolo);
        }

        [Fact]
        public void FlagsExpiryClampAndUnreadablePublications()
        {
            string root = TestHost.NewFolders();
            string docs = TestHost.Settings.DocPath;
            // primaPag 0 turns BookPage off, and verso v makes scrolling vertical. rotNumPage and
            // abilitaDocSwipe are copied as given, and coloreFondo is read as hexadecimal.
            var flags = new Pubblicazione(TestHost.WritePub(docs, "F.mbp", new XElement("mb_documento", new XAttribute("idPubblicazione", "F"),
                new XAttribute("primaPag", "0"), new XAttribute("verso", "v"), new XAttribute("rotNumPage", "2"), new XAttribute("abilitaDocSwipe", "0"),
                new XAttribute("coloreFondo", "ff0000"), new XAttribute("c1", "_"), new XAttribute("c2", "D"), new XAttribute("c3", "N"),
                new XElement("titolo", "F"), new XElement("larghezza", 1), new XElement("altezza", 1), new XElement("copertina", "manca.jpg"))));
            Assert.Equal("F", flags.ID);
            Assert.False(flags.BookPage);
            Assert.True(flags.ScrollVerticale);
            Assert.Equal(2, flags.RotNumPage);
            Assert.False(flags.SwipeDoc);
            Assert.Equal(0xff0000, flags.coloreFondo);
            Assert.Equal(new DateTime(2024, 4, 30), flags.DataScadenza);
            // A cover file that does not exist gives an empty Copertina.
            Assert.Equal("", flags.Copertina);

            Directory.CreateDirectory(Path.Combine(docs, "vuota.mbp"));
            // An ID stays null for a folder with no index.xml, for an index whose root is not
            // mb_documento, and for a file that is not a PDF.
            Assert.Null(new Pubblicazione(Path.Combine(docs, "vuota.mbp")).ID);
            Assert.Null(new Pubblicazione(TestHost.WritePub(docs, "X.mbp", new XElement("altro"))).ID);
            File.WriteAllText(Path.Combine(root, "note.txt"), "");
            Assert.Null(new Pubblicazione(Path.Combine(root, "note.txt")).ID);
        }
    }
}
