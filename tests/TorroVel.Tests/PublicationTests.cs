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
            Assert.Equal(Path.Combine(path, "copertina.jpg"), pub.Copertina);
            Assert.True(pub.BookPage);
            Assert.Equal("P1.mbp", pub.LocalPath);

            string pdf = Path.Combine(root, "Catalogo.pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            var pdfPub = new Pubblicazione(pdf);
            Assert.True(pdfPub.IsPDF);
            Assert.Equal("Catalogo", pdfPub.Titolo);
        }
    }
}
