/*
 * Tests of what the library keeps on disk: importing packages and PDFs from the shared folder,
 * single import from a pub folder, deleting publications with their notes, bookmarks, user and
 * publisher notes, and the beacon list. Each test starts with TestHost.NewFolders. Any static hook
 * or setting a test changes is put back in finally, since those outlive the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class LocalDataTests
    {
        /// <summary>
        /// Builds a package index whose title is "Titolo " + id, with a fixed publication date.
        /// </summary>
        private static string Index(string id, params object[] content) => TestHost.PubIndex(id, "Titolo " + id, "2024-01-15", content).ToString();

        private static XElement Note(string id, int pagina, string text) =>
            new XElement("nota", new XAttribute("id", id), new XAttribute("pagina", pagina), text);

        [Fact]
        public void ImportUnzipsPackagesCopiesPdfsAndMergesNotes()
        {
            string root = TestHost.NewFolders();
            string shared = TestHost.Settings.SharedPath, docs = TestHost.Settings.DocPath;
            var notes = new XElement("root", new XElement("note", Note("n1", 1, "nota editore")));
            // A package with its index at the zip root, a page file, publisher notes in note.xml,
            // and an entry whose name climbs out of the target with "../".
            TestHost.MakeZip(Path.Combine(shared, "uno.mb"), ("index.xml", Index("I1")), ("p/a.txt", "a"), ("note.xml", notes.ToString()), ("../x", "fuori"));
            // Here everything sits under a Book/ folder inside the zip.
            TestHost.MakeZip(Path.Combine(shared, "due.mb"), ("Book/", ""), ("Book/index.xml", Index("I2")), ("Book/p/b.txt", "b"));
            File.WriteAllText(Path.Combine(shared, "doc.pdf"), "%PDF");
            File.WriteAllText(Path.Combine(shared, "altro.txt"), "?");
            // Two .mb packages and one PDF; the .txt file is not counted.
            Assert.Equal(3, FileSystemManager.DocumentsToImport);

            var copied = new List<string>();
            var pdfs = new List<string>();
            int androidCopies = 0;
            // Cleared so the test can see the import set it.
            TestHost.Preferences.DocImported = false;
            FileSystemManager.OnCopyFile = copied.Add;
            FileSystemManager.OnCopyPDF = pdfs.Add;
            FileSystemManager.AndroidCopyFunc = () => androidCopies++;
            try
            {
                FileSystemManager.ImportDocuments();
                // A second round adds another PDF and a .mb file that is not a zip.
                File.WriteAllText(Path.Combine(shared, "tre.pdf"), "%PDF");
                File.WriteAllText(Path.Combine(shared, "rotto.mb"), "non zip");
                FileSystemManager.ImportDocuments();
            }
            finally
            {
                FileSystemManager.OnCopyFile = null;
                FileSystemManager.OnCopyPDF = null;
                FileSystemManager.AndroidCopyFunc = null;
            }

            // The Android copy hook ran once over the two imports.
            Assert.Equal(1, androidCopies);
            Assert.True(TestHost.Preferences.DocImported);
            // Imported files leave the shared folder; only the broken package stays.
            Assert.Equal(new[] { Path.Combine(shared, "rotto.mb") }, Directory.GetFiles(shared));
            // The folder is named from the index's id, I1 plus .mbp, not from the zip's name uno.
            Assert.True(File.Exists(Path.Combine(docs, "I1.mbp", "p", "a.txt")));
            // The Book/ level is dropped, so its index lands at the package folder's root.
            Assert.True(File.Exists(Path.Combine(docs, "I2.mbp", "index.xml")));
            Assert.True(File.Exists(Path.Combine(docs, "I2.mbp", "p", "b.txt")));
            // The "../" entry was not written next to the packages.
            Assert.False(File.Exists(Path.Combine(docs, "x")));
            Assert.Contains(Path.Combine(docs, "I1.mbp", "p", "a.txt"), copied);
            // The PDF hook got both copies in import order, each as the docs path joined to the
            // file name with "/".
            Assert.Equal(new[] { docs + "/doc.pdf", docs + "/tre.pdf" }, pdfs);
            // The notes from note.xml go to the note file named by the publication id.
            Assert.Equal("nota editore", XDocument.Load(Path.Combine(TestHost.Settings.NotePath, "I1.xml")).Descendants("nota").Single().Value);
        }

        [Fact]
        public void SingleImportAndAppFoldersTakeFromThePubFolder()
        {
            string root = TestHost.NewFolders();
            string docs = TestHost.Settings.DocPath;
            File.WriteAllText(Path.Combine(docs, "vecchio.pdf"), "%PDF");
            string pub = Path.Combine(root, "pub");
            TestHost.WritePub(pub, "emb.mbp", TestHost.PubIndex("E1", "Incorporata"));
            File.WriteAllText(Path.Combine(pub, "uno.pdf"), "%PDF");
            Directory.CreateDirectory(Path.Combine(pub, "tool.app"));
            File.WriteAllText(Path.Combine(pub, "tool.app", "f.txt"), "f");
            string cwd = Environment.CurrentDirectory;
            TestHost.Preferences.DocImported = false;
            try
            {
                // The single import looks for pub under the current directory. That directory is
                // process-wide, so it is restored in finally.
                Environment.CurrentDirectory = root;
                FileSystemManager.ImportDocumentSingle();
                new FileSystemManager().CopyAppFolders();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            // The PDF already in docs is gone, and only uno.pdf is there.
            Assert.Equal(new[] { "uno.pdf" }, Directory.GetFiles(docs).Select(Path.GetFileName));
            // The embedded package is stored under its id E1, not under emb.
            Assert.True(File.Exists(Path.Combine(docs, "E1.mbp", "index.xml")));
            Assert.True(TestHost.Preferences.DocImported);
            // CopyAppFolders copies .app folders, with their files, into the shared folder.
            Assert.True(File.Exists(Path.Combine(TestHost.Settings.SharedPath, "tool.app", "f.txt")));
        }

        [Fact]
        public void DeleteRemovesPublicationsAndDeleteForSingleTheirNotes()
        {
            TestHost.NewFolders();
            string docs = TestHost.Settings.DocPath, notes = TestHost.Settings.NotePath;
            foreach (string id in new[] { "A", "B" })
            {
                TestHost.WritePub(docs, id + ".mbp", TestHost.PubIndex(id, id));
                File.WriteAllText(Path.Combine(notes, id + ".xml"), "<root/>");
            }
            string pdf = Path.Combine(docs, "C.pdf");
            File.WriteAllText(pdf, "%PDF");
            // A package index with an id but no title.
            TestHost.WritePub(docs, "N.mbp", new XElement("mb_pubblicazione", new XAttribute("idPubblicazione", "N")));

            Assert.True(FileSystemManager.Delete(pdf));
            Assert.False(File.Exists(pdf));
            // DeleteForSingle keeps A and removes B together with B's note file.
            Assert.True(PubblicazioniManager.DeleteForSingle("A"));
            Assert.True(Directory.Exists(Path.Combine(docs, "A.mbp")));
            Assert.False(Directory.Exists(Path.Combine(docs, "B.mbp")));
            Assert.Equal(new[] { "A.xml" }, Directory.GetFiles(notes).Select(Path.GetFileName));
            Assert.True(FileSystemManager.Delete(new Pubblicazione(Path.Combine(docs, "A.mbp"))));
            // After A is deleted, only N.mbp is left.
            Assert.Equal(new[] { "N.mbp" }, Directory.GetDirectories(docs).Select(Path.GetFileName));
        }

        [Fact]
        public void BookmarksAddOncePerPageOrderEditAndDelete()
        {
            TestHost.NewFolders();
            var pub = TestHost.TwoDocumentPub();
            var manager = new BookmarksManager(pub);
            Bookmark Mark(string doc, int page, int abs) => new Bookmark { Pubblicazione = "P2", Documento = doc, Titolo = "pag " + abs, Pagina = page, PaginaAbs = abs };

            Assert.True(manager.AddBookmark(Mark("D2", 2, 4)));
            Assert.True(manager.AddBookmark(Mark("D1", 1, 1)));
            // A second bookmark on the same page is refused.
            Assert.False(manager.AddBookmark(Mark("D1", 1, 1)));
            // Listed by absolute page, not in the order added.
            Assert.Equal(new[] { 1, 4 }, manager.GetBookMarks().Select(b => b.PaginaAbs));
            Assert.Equal("D2", manager.GetBookmarkByPage(4).Documento);
            Assert.Null(manager.GetBookmarkByPage(2));

            var edit = Mark("D2", 2, 4);
            edit.Titolo = "nuovo";
            Assert.True(manager.EditBookMark(edit));
            // The edit is saved: a new manager reads the new title.
            Assert.Equal("nuovo", new BookmarksManager(pub).GetBookmarkByPage(4).Titolo);
            Assert.True(manager.DeleteBookmark(4));
            Assert.False(manager.DeleteBookmark(4));
            Assert.Single(manager.GetBookMarks());

            File.WriteAllText(Path.Combine(TestHost.Settings.DocPath, "a.pdf"), "%PDF");
            File.WriteAllText(Path.Combine(TestHost.Settings.DocPath, "b.pdf"), "%PDF");
            var pdfA = new Pubblicazione(Path.Combine(TestHost.Settings.DocPath, "a.pdf"));
            new BookmarksManager(pdfA).AddBookmark(new Bookmark { Pubblicazione = "a", Documento = "a", Titolo = "t", Pagina = 3, PaginaAbs = 3 });
            // PDF bookmarks are kept in one bookmarks.xml beside the notes folder.
            Assert.True(File.Exists(Path.Combine(TestHost.Settings.NotePath, "..", "bookmarks.xml")));
            // Even so, each PDF sees only its own bookmarks.
            Assert.Empty(new BookmarksManager(new Pubblicazione(Path.Combine(TestHost.Settings.DocPath, "b.pdf"))).GetBookMarks());
            Assert.Single(new BookmarksManager(pdfA).GetBookMarks());
        }

        [Fact]
        public void NotesEditLoadDeleteMergeAndInline()
        {
            TestHost.NewFolders();
            // The first document holds an object with an inline user note, n1.
            var pub = TestHost.TwoDocumentPub(TestHost.Obj("n", new XElement("notaUtente", new XAttribute("id", "n1"), new XAttribute("inline", "1"))));
            var manager = new NoteManager(pub);
            NotaUtente Nota(string id, int page, string text) =>
                new NotaUtente { ID = id, Pagina = page, Testo = text, Titolo = "", Codice = "", IdDocumento = "D1", IdPubblicazione = "P2" };

            Assert.True(manager.EditNota(Nota("n1", 2, "prima")));
            // Editing the same id again replaces the text rather than adding a second note.
            Assert.True(manager.EditNota(Nota("n1", 2, "dopo")));
            Assert.True(manager.EditNota(Nota("n2", 1, "")));
            Assert.True(manager.EditNota(Nota("n3", 1, "pagina uno")));
            // n2, which has empty text, is not listed; n3 on page 1 comes before n1 on page 2.
            Assert.Equal(new[] { "n3", "n1" }, manager.GetNote().Select(n => n.ID));
            var stored = XDocument.Load(Path.Combine(TestHost.Settings.NotePath, "P2.xml")).Descendants("nota").First(n => (string)n.Attribute("id") == "n1");
            // User notes are stored with user="1".
            Assert.Equal(("dopo", "1"), (stored.Value, (string)stored.Attribute("user")));
            var load = Nota("n1", 2, null);
            // LoadNota fills in the note's text from storage, found by id.
            manager.LoadNota(load);
            Assert.Equal("dopo", load.Testo);
            Assert.True(manager.DeleteNota(Nota("n3", 1, "")));
            Assert.False(manager.DeleteNota(Nota("n3", 1, "")));

            string defaults = Path.Combine(TestHost.Settings.NotePath, "..", "default.xml");
            new XDocument(new XElement("root", Note("n4", 1, "vecchio"))).Save(defaults);
            // The first merge adds n4.
            NoteManager.MergeDefaultNotes(defaults, "P2");
            new XDocument(new XElement("root", Note("n4", 1, "nuovo"), Note("n1", 2, "editore"), Note("n5", 3, "aggiunta"))).Save(defaults);
            NoteManager.MergeDefaultNotes(defaults, "P2");
            // The second merge updates n4 and adds n5, but leaves the user's text on n1; the notes
            // are listed by page.
            Assert.Equal(new[] { "n4:nuovo", "n1:dopo", "n5:aggiunta" }, new NoteManager(pub).GetNote().Select(n => n.ID + ":" + n.Testo));

            var d1 = pub.GetDocumento("D1");
            // True for the id of the inline note on page 1; an unknown id, page 9 or page 0 gives
            // false.
            Assert.True(manager.NotaIsInline(Nota("n1", 1, ""), d1));
            Assert.False(manager.NotaIsInline(Nota("n9", 1, ""), d1));
            Assert.False(manager.NotaIsInline(Nota("n1", 9, ""), d1));
            Assert.False(manager.NotaIsInline(Nota("n1", 0, ""), d1));

            NoteManager PdfNotes(string name)
            {
                File.WriteAllText(Path.Combine(TestHost.Settings.DocPath, name + ".pdf"), "%PDF");
                return new NoteManager(new Pubblicazione(Path.Combine(TestHost.Settings.DocPath, name + ".pdf")));
            }
            var onA = Nota("n1", 1, "su a");
            onA.IdPubblicazione = "a";
            Assert.True(PdfNotes("a").EditNota(onA));
            // Notes for all PDFs share one pdf.xml in the notes folder.
            Assert.True(File.Exists(Path.Combine(TestHost.Settings.NotePath, "pdf.xml")));
            var onB = Nota("n1", 1, "su b");
            onB.IdPubblicazione = "b";
            var pdfB = PdfNotes("b");
            // Notes are kept apart by publication id: b sees none of a's notes, although both use
            // the id n1.
            Assert.Empty(pdfB.GetNote());
            Assert.False(pdfB.DeleteNota(onB));
            Assert.True(pdfB.EditNota(onB));
            var loadA = Nota("n1", 1, null);
            PdfNotes("a").LoadNota(loadA);
            // Saving b's n1 left a's text unchanged.
            Assert.Equal("su a", loadA.Testo);
        }

        [Fact]
        public void BeaconsAreRecordedOnImportAndRemovedOnDelete()
        {
            TestHost.NewFolders();
            // Only B1's index carries major and minor.
            TestHost.MakeZip(Path.Combine(TestHost.Settings.SharedPath, "b.mb"), ("index.xml", Index("B1", new XAttribute("major", "1"), new XAttribute("minor", "2"))));
            TestHost.MakeZip(Path.Combine(TestHost.Settings.SharedPath, "c.mb"), ("index.xml", Index("C1")));
            TestHost.Settings.Ibeacon = true;
            try
            {
                FileSystemManager.ImportDocuments();
                // With Ibeacon on, the import writes B1 to mbeacon.xml beside the notes folder.
                Assert.Contains("B1", File.ReadAllText(Path.Combine(TestHost.Settings.NotePath, "..", "mbeacon.xml")));
                MbeaconManager.LoadDevices();
                var device = MbeaconManager.Devices.Single();
                // C1 has no major and minor, so it is not listed.
                Assert.Equal(("B1", 1, 2), (device.DocId, (int)device.Major, (int)device.Minor));
                Assert.Equal(Path.Combine(TestHost.Settings.DocPath, "B1.mbp"), device.FullPath);

                Assert.True(FileSystemManager.Delete(PubblicazioniManager.GetPublicationByID("B1")));
                MbeaconManager.LoadDevices();
                // Deleting the publication removes its device.
                Assert.Empty(MbeaconManager.Devices);
            }
            finally
            {
                TestHost.Settings.Ibeacon = false;
            }
        }
    }
}
