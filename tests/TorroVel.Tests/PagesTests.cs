/*
 * Exercises how a publication's documents, pages and page objects are read from XML. Covered:
 * every object tag type and the key it is stored under, page numbering across documents, and
 * background and PDF detection. Also covered are book-style page pairing and full-text search over
 * testi.xml. Each test starts from fresh folders made by TestHost.NewFolders.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class PagesTests
    {
        private static XAttribute A(string name, object value) => new XAttribute(name, value);

        [Fact]
        public void DocumentsPagesAndEveryObjectTagLoad()
        {
            TestHost.NewFolders();
            // Set before loading, because the hlink placeholder is replaced with this name while
            // the page is read.
            TestHost.Preferences.DownloadUsername = "mario";
            // The assertions read these objects from the first page of the first document. The
            // last obj has no tag inside and must be dropped.
            var pub = TestHost.TwoDocumentPub(
                TestHost.Obj("trigger", new XElement("nstate", A("ref", "ms"))),
                TestHost.Obj("ms", new XElement("multistato", A("autoplay", "1"),
                    new XElement("stato", A("name", "s1"), A("link", "a.png")), new XElement("stato", A("name", "s2"), A("link", "b.png")))),
                TestHost.Obj("img", A("panAbilitato", "1"), new XElement("image", A("link", "x%20y.png"))),
                TestHost.Obj("goto", new XElement("goToPub", A("pub", "altra.mb"), A("cartella", "d"), A("pag", "3"))),
                TestHost.Obj("zoom", new XElement("zoomSpecifico", A("link", "z.png"), A("zoom", "0"))),
                TestHost.Obj("vid", new XElement("video", A("link", "v.mp4"), A("autoplay", "1"))),
                TestHost.Obj("aud", new XElement("audio", A("link", "a.mp3"), A("loop", "true"))),
                TestHost.Obj("slnav", new XElement("nslide", A("ref", "sl"))),
                TestHost.Obj("ctrl", new XElement("audioControl", A("ref", "aud"), A("azione", "play"))),
                TestHost.Obj("br", new XElement("browser", A("urlStream", "http://b/"), A("tipo", "pdf"))),
                TestHost.Obj("link", new XElement("hlink", A("link", "http://h/?u=!-TorroVelCodiceUtente-!"))),
                TestHost.Obj("gif", new XElement("gif", A("link", "g.gif"))),
                TestHost.Obj("scr", new XElement("scroller", A("scrollerAbilitato", "1"), TestHost.Obj("inner", new XElement("image", A("link", "i.png"))))),
                TestHost.Obj("pan", new XElement("panScroll", A("ref", "scr"))),
                TestHost.Obj("nota", new XElement("notaUtente", A("id", "n1"), A("inline", "1"))),
                TestHost.Obj("app", new XElement("appFunc")),
                TestHost.Obj("map", new XElement("mappa", A("url", "bad url")), new XElement("animazione")),
                TestHost.Obj("cart", new XElement("cartCmd", A("idProd", "p1"), A("nome", "Penna"), A("prezzo", "4.50"))),
                TestHost.Obj("social", new XElement("socialSharing", A("social", "fb"))),
                TestHost.Obj("vemb", new XElement("videoEmbed", A("youtube", "abc"))),
                TestHost.Obj("sl", new XElement("slider", new XElement("stato", A("name", "s1"),
                    TestHost.Obj("sv", new XElement("video", A("autoplay", "1"), A("fullScreen", "1"))),
                    TestHost.Obj("sm", new XElement("multistato", new XElement("stato", A("name", "x"))))))),
                new XElement("obj", A("name", "broken")));

            Assert.Equal(2, pub.Documenti.Count);
            Assert.Equal(5, pub.PagesCount);
            var first = pub.Documenti[0].Articoli[0];
            // Page indexes restart at 1 in each document: two pages in D1, then three in D2.
            Assert.Equal(new[] { 1, 2, 1, 2, 3 }, pub.Documenti.SelectMany(d => d.Articoli).Select(a => a.Index));
            Assert.Equal("D2", pub.Documenti[1].Articoli[2].IdDocumento);
            Assert.Equal(768.5f, first.Width);
            Assert.Equal("a1.jpg", first.Sfondo);
            Assert.Equal("", first.Base);

            var names = first.Oggetti.Select(o => o.Nome).ToList();
            Assert.DoesNotContain("broken", names);
            // Objects that others refer to are loaded first: ms comes before trigger, which points
            // at it, and sl before slnav.
            Assert.True(names.IndexOf("ms") < names.IndexOf("trigger"));
            Assert.True(names.IndexOf("sl") < names.IndexOf("slnav"));
            // Finds an object by name and casts the element stored under the given key, which is
            // not always the tag name.
            T El<T>(string obj, string key) => (T)first.Oggetti.Single(o => o.Nome == obj).Elementi[key];

            Assert.Equal(new[] { "s1", "s2" }, El<Multistato>("ms", "multistato").Stati.Select(s => s.Name));
            // Links are URL-decoded, so %20 becomes a space.
            Assert.Equal("x y.png", El<Image>("img", "image").Link);
            // The .mb extension of a goToPub target becomes .mbp.
            Assert.Equal("altra.mbp", El<PubNav>("goto", "goToPub").Pubblicazione);
            // A zoom of 0 comes back as 1.
            Assert.Equal(1, El<ZoomSpecifico>("zoom", "zoomSpecifico").Zoom);
            Assert.True(El<Video>("vid", "video").Autoplay);
            Assert.True(El<Audio>("aud", "audio").Loop);
            // Some tags are stored under another key. nslide is kept as slideNav, audioControl as
            // control with Tipo audio, panScroll as scrollCmd, and gif as a Browser with Tipo gif.
            Assert.Equal("sl", El<SlideNav>("slnav", "slideNav").Reference);
            Assert.Equal("audio", El<Control>("ctrl", "control").Tipo);
            // A browser of type pdf has PageFit set.
            Assert.True(El<Browser>("br", "browser").PageFit);
            // The user-code placeholder in the link is replaced by the DownloadUsername set above.
            Assert.Equal("http://h/?u=mario", El<Collegamento>("link", "hlink").Link);
            Assert.Equal("gif", El<Browser>("gif", "browser").Tipo);
            Assert.Equal("inner", El<Scroller>("scr", "scroller").Oggetti.Single().Nome);
            Assert.Equal("scroll", El<ScrollControl>("pan", "scrollCmd").Action);
            // notaUtente takes the page's index, 1 here.
            Assert.Equal(1, El<NotaUtente>("nota", "notaUtente").Pagina);
            Assert.IsType<AppFunc>(El<AppFunc>("app", "appFunc"));
            Assert.IsType<Animazione>(El<Animazione>("map", "animazione"));
            // The mappa with an unusable url is left out, but the animazione in the same obj is
            // still loaded.
            Assert.False(first.Oggetti.Single(o => o.Nome == "map").Elementi.ContainsKey("mappa"));
            var prodotto = El<CartControl>("cart", "cartCmd").Prodotto;
            // The price text 4.50 parses to 4.5, and the quantity starts at 1.
            Assert.Equal(("p1", 4.5f, 1), (prodotto.Id, prodotto.Prezzo, prodotto.Quantita));
            Assert.Equal("fb", El<SocialSharing>("social", "socialSharing").Social);
            Assert.Equal("abc", El<VideoEmbed>("vemb", "videoEmbed").YoutubeID);
            var slideVideo = (Video)El<Slider>("sl", "slider").Stati.Single().Oggetti[0].Elementi["video"];
            // Inside a slider, a video's autoplay and fullScreen are off even though the XML sets
            // both.
            Assert.False(slideVideo.Autoplay || slideVideo.Fullscreen);

            // GetElements holds as many elements as all the page's objects hold in Elementi
            // together.
            Assert.Equal(first.Oggetti.Sum(o => o.Elementi.Count), first.GetElements().Count);
        }

        [Fact]
        public void ObjectsCopyThePanAttributesOntoTheirImageAndRawXmlListsEveryObj()
        {
            var objNode = TestHost.Obj("img", new XAttribute("panZoomMax", "3"), new XElement("image"));
            // Building the Oggetto writes the obj's pan attributes onto its image child in place,
            // so the change shows on the caller's XElement.
            new Oggetto(objNode, 1);
            Assert.Equal("3", objNode.Element("image").Attribute("panZoomMax").Value);

            var page = new XElement("mb_articolo", TestHost.Obj("a"), TestHost.Obj("b", new XElement("scroller", TestHost.Obj("c"))));
            // Nested obj elements are listed too, in document order, so c inside the scroller
            // follows b.
            var raw = Articolo.GetOggettiFromXml(page);
            Assert.Equal(new[] { "a", "b", "c" }, raw.Select(o => o.Nome));
            Assert.Equal(1.5f, raw[0].X);
        }

        [Fact]
        public void AFolderWhoseIndexIsADocumentIsItsOwnDocumentAndAPdfIsOne()
        {
            string root = TestHost.NewFolders();
            string pubPath = Path.Combine(TestHost.Settings.DocPath, "S.mbp");
            Directory.CreateDirectory(pubPath);
            // An index.xml written straight into S.mbp makes the folder a single document S1 with
            // pages p1 and p2.
            TestHost.WriteDocument(TestHost.Settings.DocPath, "S.mbp", "S1", new[] { "p1", "p2" });
            File.WriteAllText(Path.Combine(pubPath, "sfondo.pdf"), "%PDF");
            // Only p1 has its own sfondo.pdf. The one at the publication root does not make p2 a
            // PDF page, so p2 keeps its jpg.
            File.WriteAllText(Path.Combine(pubPath, "p1", "sfondo.pdf"), "%PDF");
            var pub = new Pubblicazione(pubPath);
            pub.LoadDocuments();
            Assert.Equal("S1", pub.Documenti.Single().ID);
            Assert.Equal(2, pub.PagesCount);
            var pages = pub.Documenti.Single().Articoli;
            Assert.Equal((Path.Combine("p1", "sfondo.pdf"), SfondoType.PDF), (pages[0].Sfondo, pages[0].TipoSfondo));
            Assert.Equal(("p2.jpg", SfondoType.IMG), (pages[1].Sfondo, pages[1].TipoSfondo));

            string pdf = Path.Combine(TestHost.Settings.DocPath, "Libro.pdf");
            File.WriteAllText(pdf, "%PDF");
            // A lone PDF file loads as one document, named after the file without its extension.
            var pdfPub = new Pubblicazione(pdf);
            pdfPub.LoadDocuments();
            Assert.Equal("Libro", pdfPub.Documenti.Single().ID);
        }

        [Fact]
        public void PageMovesAcrossDocuments()
        {
            TestHost.NewFolders();
            var pub = TestHost.TwoDocumentPub();

            // Without an id the first document is returned; an unknown id gives null.
            Assert.Equal("D1", pub.GetDocumento().ID);
            Assert.Equal("D2", pub.GetDocumento("D2").ID);
            Assert.Null(pub.GetDocumento("nope"));
            // D1 has two pages, so absolute page 3 is D2 page 1, and the reverse holds. A page
            // past the end comes back unchanged against D1, and an empty document id leaves the
            // number as it is.
            Assert.Equal(new System.Collections.Generic.KeyValuePair<string, int>("D2", 1), pub.AbsoluteToRelativePage(3));
            Assert.Equal(3, pub.RelativeToAbsolutePage("D2", 1));
            Assert.Equal(new System.Collections.Generic.KeyValuePair<string, int>("D1", 9), pub.AbsoluteToRelativePage(9));
            Assert.Equal(4, pub.RelativeToAbsolutePage("", 4));

            var d2 = pub.GetDocumento("D2");
            // Pages are paired two by two, so three pages give one pair and one single.
            Assert.Equal(new[] { 2, 1 }, d2.GetArticoliDouble().Select(p => p.Count));
            // In book mode the first slot is empty, so page 1 stands alone and pages 2 and 3 face
            // each other.
            var book = d2.GetArticoliDouble(true);
            Assert.Null(book[0][0]);
            Assert.Equal(new[] { 2, 3 }, book[1].Select(a => a.Index));

            // The page text "2" parses to 2. Url keeps the folder and swaps the .pdf extension for
            // .mb.
            var nav = new PubNav("cat.pdf", "D1", "cartella", "2");
            Assert.Equal(("cat.pdf", 2), (nav.Pubblicazione, nav.Pagina));
            Assert.Equal(Path.Combine("cartella", "cat") + ".mb", nav.Url);
        }

        [Fact]
        public void TextSearchCountsHitsAndOrdersByThem()
        {
            TestHost.NewFolders();
            var pub = TestHost.TwoDocumentPub();
            // Reports false until testi.xml exists in the publication folder.
            Assert.False(pub.TestiXmlIsReadable());
            // The D9 entry names no existing document and adds no hit. The second entry has no
            // idDocumento, but its absolute page 1 places a2 in D1.
            var testi = new XElement("testi",
                new XElement("pagina", new XAttribute("idDocumento", "D9"), new XAttribute("percorso", "a2"), new XElement("textFrame", "mare")),
                new XElement("pagina", new XAttribute("percorso", "a2"), new XAttribute("paginaAssoluto", "1"), new XElement("textFrame", "Il MARE")),
                new XElement("pagina", new XAttribute("idDocumento", "D2"), new XAttribute("percorso", "b3"),
                    new XElement("textFrame", "mare, mare"), new XElement("textFrame", "Mare")),
                new XElement("pagina", new XAttribute("idDocumento", "D2"), new XAttribute("percorso", "b1"), new XElement("textFrame", "monti")));
            new XDocument(testi).Save(Path.Combine(pub.Path, "testi.xml"));

            Assert.True(pub.TestiXmlIsReadable());
            // Matching ignores case and counts every occurrence, so b3 scores three and a2 one.
            // Results are ordered by that count, highest first.
            var hits = pub.CercaArticoli("mare").ToList();
            Assert.Equal(2, hits.Count);
            Assert.Equal(("b3", 3, 3), (hits[0].Key.Path, hits[0].Value[0], hits[0].Value[1]));
            Assert.Equal(("a2", "D1", 1), (hits[1].Key.Path, hits[1].Key.IdDocumento, hits[1].Value[0]));
            // A partial word such as ma matches nothing.
            Assert.Empty(pub.CercaArticoli("ma"));
        }
    }
}
