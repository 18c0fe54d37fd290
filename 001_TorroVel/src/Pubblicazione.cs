/*
 * Builds an in-memory description of a publication from either a folder holding index.xml or a
 * single .pdf file, then lets the viewer load its documents, search the text in testi.xml and
 * convert page numbers. The constructor reads only header attributes; LoadDocuments must run
 * afterwards to fill Documenti, which PagesCount, CercaArticoli, GetDocumento and both page
 * conversions read. Absolute pages count across the whole publication, relative pages count within
 * one document, and the conversions add up each document's Articoli count in list order. PubNav,
 * ScrollControl and Scroller each turn one XML element's attributes into properties, filling
 * defaults for missing ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
    /// <summary>
    /// One publication, either a folder described by index.xml or a single PDF; IsPDF records which
    /// constructor branch ran and steers every later method.
    /// </summary>
    public class Pubblicazione
    {
        public string ID { get; set; }
        public string NomeFile { get; set; } //Nomefile
        public string Versione { get; set; }
        public string Script { get; set; }
        public string Titolo { get; set; }
        public int Larghezza { get; set; }
        public int Altezza { get; set; }
        /// <summary>
        /// Stays null until LoadDocuments runs, so callers that read it must load first.
        /// </summary>
        public List<Documento> Documenti { get; set; }
        public bool VisioneBarre { get; set; }
        public bool GestioneBarre { get; set; }
        public bool Swipe { get; set; } //Cambio Articolo swippa
        public bool AbilitaZoom { get; set; }
        public string Autore { get; set; }
        public string Orientamento { get; set; }
        public bool AutoOrients { get; set; }
        public DateTime DataPubblicazione { get; set; }
        public DateTime DataScadenza { get; set; }
        /// <summary>
        /// Colour read as a hexadecimal integer, white (16777215) when index.xml gives none.
        /// </summary>
        public int coloreFondo { get; set; }
        public string Copertina { get; set; } //Individuo copertina
        /// <summary>
        /// Set to 1 for folders whose attribute is missing, non-positive or whose Orientamento is
        /// "O", and to 2 for PDFs.
        /// </summary>
        public int RotNumPage { get; set; }
        public bool IsPDF { get; set; }
        public string Path { get; set; }
        public bool NoteUtenti { get; set; }
        public bool BookPage { get; set; }
        public bool ScrollVerticale { get; set; }
        public DocumentOS OS { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public bool SearchText { get; set; }
        public bool SwipeDocSeguente { get; set; } //Cambio Documento con swippa
        public bool SwipeDoc { get; set; }
        public string PinUscita { get; set; }
        public bool Autoplay { get; set; }
        /// <summary>
        /// Last write time of index.xml, read when the header is loaded.
        /// </summary>
        public DateTime DataModificaFile { get; set; }

        public string LocalPath
        {
            get
            {
                // Strips the settings document folder's full path from Path and trims slashes, so
                // with DocPath resolving to "/data/docs" and Path "/data/docs/rivista" the result
                // is "rivista".
                var di = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);

                return Path.Replace(di.FullName, "").Trim('/');
            }
        }

        public int PagesCount
        {
            get
            {
                // Counts articles across loaded documents; returns 0 before LoadDocuments has run.
                if (Documenti != null)
                    return Documenti.Sum(l => l.Articoli.Count);

                return 0;
            }
        }

        /// <summary>
        /// A directory is read through its index.xml, a file only if it ends in .pdf; any other
        /// path leaves every property at its default, including a null Path.
        /// </summary>
        public Pubblicazione(string path)
        {
            if (Directory.Exists(path))
            {
                var di = new DirectoryInfo(path);

                try
                {
                    var indexPath = System.IO.Path.Combine(di.FullName, "index.xml");
                    if (File.Exists(indexPath))
                    {
                        XDocument xdoc = XDocument.Load(indexPath);

                        // The root may be either element; if neither exists stampaEl is null, the
                        // attribute reads below throw and the catch logs it, leaving the object
                        // partly filled.
                        var stampaEl = xdoc.Element("mb_pubblicazione");
                        if (stampaEl == null)
                            stampaEl = xdoc.Element("mb_documento");


                        ID = XMLUtils.GetStringValue(stampaEl.Attribute("idPubblicazione"));
                        NomeFile = di.Name;
                        Versione = XMLUtils.GetStringValue(stampaEl.Attribute("versione"));
                        Script = XMLUtils.GetStringValue(stampaEl.Attribute("script"));

                        // titolo, larghezza and altezza are required child elements; a missing one
                        // or a non-numeric size throws and is logged by the catch.
                        Titolo = stampaEl.Element("titolo").Value;
                        Autore = XMLUtils.GetStringValue(stampaEl.Attribute("autore"));
                        Larghezza = Convert.ToInt32(stampaEl.Element("larghezza").Value);
                        Altezza = Convert.ToInt32(stampaEl.Element("altezza").Value);
                        VisioneBarre = XMLUtils.GetBoolValue(stampaEl.Attribute("visioneBarre"));
                        GestioneBarre = XMLUtils.GetBoolValue(stampaEl.Attribute("gestioneBarre"));
                        Path = di.FullName;
                        NoteUtenti = XMLUtils.GetBoolValue(stampaEl.Attribute("noteUtentePresenti"));

                        // Only assigned when present, so a missing attribute leaves Swipe false.
                        if (stampaEl.Attribute("swipe") != null)
                        {
                            Swipe = XMLUtils.GetBoolValue(stampaEl.Attribute("swipe"));
                        }

                        AbilitaZoom = XMLUtils.GetBoolValue(stampaEl.Attribute("abilitaZoom"));
                        Orientamento = XMLUtils.GetStringValue(stampaEl.Attribute("orientamento"));
                        AutoOrients = XMLUtils.GetBoolValue(stampaEl.Attribute("autoOrients"));
                        DataPubblicazione = XMLUtils.GetDateTimeValue(stampaEl.Attribute("dataPubblicazione"));


                        OS = (DocumentOS)XMLUtils.GetIntValue(stampaEl.Attribute("os"));
                        Major = XMLUtils.GetIntValue(stampaEl.Attribute("major"));
                        Minor = XMLUtils.GetIntValue(stampaEl.Attribute("minor"));

                        var c1 = XMLUtils.GetStringValue(stampaEl.Attribute("c1"));
                        var c2 = XMLUtils.GetStringValue(stampaEl.Attribute("c2"));
                        var c3 = XMLUtils.GetStringValue(stampaEl.Attribute("c3"));

                        // Each of c1, c2, c3 holds one character whose code minus 64 gives the
                        // day, month and year offset: a character with code 67 gives day 3, and
                        // code 64+n gives year 2010+n.
                        if (c1 != "" && c2 != "" && c3 != "")
                        {
                            int day = Char.ConvertToUtf32(c1, 0) - 64;
                            int month = Char.ConvertToUtf32(c2, 0) - 64;
                            int year = (Char.ConvertToUtf32(c3, 0) + 2010) - 64;

                            // Clamps an out-of-range day to the month's last day, so day 31 with
                            // month 2 becomes the last day of February for that year.
                            if (day <= DateTime.DaysInMonth(year, month))
                            {
                                DataScadenza = new DateTime(year, month, day);
                            }
                            else
                            {
                                DataScadenza = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                            }
                        }
                        else
                        {
                            // MinValue marks that any of the three attributes was absent or empty.
                            DataScadenza = DateTime.MinValue;
                        }


                        if (stampaEl.Attribute("coloreFondo") != null)
                        {
                            // Base-16 parsing accepts the value with or without a 0x prefix, so
                            // "FF0000" and "0xFF0000" both give 16711680.
                            coloreFondo = Convert.ToInt32(stampaEl.Attribute("coloreFondo").Value, 16);
                        }
                        else
                        {
                            coloreFondo = Convert.ToInt32("0xFFFFFF", 16);
                        }

                        int rotNumPage = XMLUtils.GetIntValue(stampaEl.Attribute("rotNumPage"));
                        if (rotNumPage <= 0 || Orientamento == "O")
                        {
                            rotNumPage = 1;
                        }
                        RotNumPage = rotNumPage;

                        // BookPage defaults to true when primaPag is absent, not to false like the
                        // other booleans.
                        if (stampaEl.Attribute("primaPag") == null)
                        {
                            BookPage = true;
                        }
                        else
                        {
                            BookPage = XMLUtils.GetBoolValue(stampaEl.Attribute("primaPag"));
                        }


                        // The upper-casing makes both "v" and "V" select vertical scrolling; any
                        // other value, or none, means horizontal.
                        if (XMLUtils.GetStringValue(stampaEl.Attribute("verso")).ToUpper() == "V")
                        {
                            ScrollVerticale = true;
                        }
                        else
                        {
                            ScrollVerticale = false;
                        }

                        var copertinaFile = "";
                        Copertina = "";

                        // The cover file name comes from the copertina element or falls back to
                        // copertina.jpg.
                        if (stampaEl.Element("copertina") != null)
                        {
                            copertinaFile = stampaEl.Element("copertina").Value;
                        }
                        else
                        {
                            copertinaFile = "copertina.jpg";
                        }

                        // Copertina stays empty unless the named file actually exists in the
                        // folder.
                        if (File.Exists(System.IO.Path.Combine(Path, copertinaFile)))
                        {
                            Copertina = System.IO.Path.Combine(Path, copertinaFile);
                        }

                        SwipeDocSeguente = XMLUtils.GetBoolValue(stampaEl.Attribute("swipeDocSeguente"));

                        // Unlike SwipeDocSeguente, this flag is true when its attribute is
                        // missing.
                        SwipeDoc = stampaEl.Attribute("abilitaDocSwipe") == null || XMLUtils.GetBoolValue(stampaEl.Attribute("abilitaDocSwipe"));
                        PinUscita = XMLUtils.GetStringValue(stampaEl.Attribute("pinUscita"));
                        Autoplay = XMLUtils.GetBoolValue(stampaEl.Attribute("autoplay"));
                        DataModificaFile = File.GetLastWriteTime(indexPath);
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("Errore anteprima documento " + di.Name, ex.Message);
                }

            }
            else if (File.Exists(path))
            {
                var fi = new FileInfo(path);
                // Non-PDF files return before any property is set.
                if (fi.Extension.ToLower() != ".pdf")
                    return;

                try
                {
                    // A PDF uses its file name without extension as both ID and Titolo, and
                    // LoadDocuments later reuses Titolo as the single document's ID.
                    ID = System.IO.Path.GetFileNameWithoutExtension(fi.Name);

                    IsPDF = true;

                    NomeFile = fi.Name;
                    Versione = "";
                    Script = "";

                    Titolo = System.IO.Path.GetFileNameWithoutExtension(fi.Name);
                    Autore = "";
                    VisioneBarre = false;
                    GestioneBarre = true;
                    Swipe = true;
                    AbilitaZoom = true;
                    AutoOrients = true;
                    // PDFs have no stored date, so each construction stamps the current time.
                    DataPubblicazione = DateTime.Now;

                    coloreFondo = Convert.ToInt32("0xFFFFFF", 16);

                    RotNumPage = 2;
                    Path = fi.FullName;

                    OS = DocumentOS.All;
                    var settings = DataManager.Get<ISettingsManager>().Settings;

                    // The book-page choice for PDFs comes from the application settings, not from
                    // the file.
                    BookPage = settings.BookPage;

                }
                catch (Exception ex)
                {
                    Utils.WriteLog("Errore anteprima documento " + fi.Name, ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds Documenti from scratch on each call: one Documento for a PDF, one per documento
        /// element with a path for an mb_pubblicazione index, or the folder itself as a single
        /// Documento for an mb_documento index.
        /// </summary>
        public void LoadDocuments()
        {
            Documenti = new List<Documento>();
            // Computed before any early return, so SearchText is false for PDFs and for folders
            // without a readable testi.xml.
            SearchText = TestiXmlIsReadable();

            if (IsPDF)
            {
                var doc = new Documento();
                doc.Path = Path;

                doc.ID = Titolo;
                doc.Titolo = Titolo;

                Documenti.Add(doc);
                return;
            }

            // Path is null when the constructor found neither a folder nor a PDF, leaving
            // Documenti empty.
            if (Path == null)
                return;

            var indexPath = System.IO.Path.Combine(Path, "index.xml");

            if (!File.Exists(indexPath))
            {

                return;
            }

            // Only the mb_pubblicazione root is looked up here; an mb_documento root yields null
            // and falls through to the single-document branch.
            var stampaEl = XDocument.Load(indexPath).Element("mb_pubblicazione");

            if (stampaEl != null)
            {
                // Descendants finds documento elements at any depth, in document order, which
                // fixes the order the page conversions rely on.
                var docEls = (from XElement el in stampaEl.Descendants("documento") select el);

                foreach (var el in docEls)
                {
                    var str = XMLUtils.GetStringValue(el.Attribute("path"));


                    // Entries without a path attribute are skipped rather than added as empty
                    // documents.
                    if (str != "")
                    {
                        var doc = new Documento(System.IO.Path.Combine(Path, str));

                        Documenti.Add(doc);

                    }
                }
            }
            else
            {
                var doc = new Documento(Path);
                Documenti.Add(doc);
            }
        }

        /// <summary>
        /// Reports whether testi.xml holds at least one non-empty textFrame; a missing or malformed
        /// file, or a null Path making Combine throw, is logged and reported as false.
        /// </summary>
        public bool TestiXmlIsReadable()
        {
            if (IsPDF)
                return false;

            try
            {
                var path = System.IO.Path.Combine(Path, "testi.xml");

                var doc = XDocument.Load(path);

                var trimmedDescendantTextElements =
                    from parentEl in doc.Descendants("textFrame")
                    where parentEl.Value != ""
                    select parentEl;

                return trimmedDescendantTextElements.Count() > 0 ? true : false;
            }
            catch (Exception ex)
            {
                Utils.WriteLog("TestiXmlIsReadable", ex.Message);

                return false;
            }

        }

        /// <summary>
        /// Cerco la parola in tutti i documenti della pubblicazione
        /// </summary>
        /// <param name="search">search text</param>
        /// <returns>quanti articoli e per ognuno il numero di occorrenze</returns>
        public Dictionary<Articolo, int[]> CercaArticoli(string search)
        {
            // Matches each pagina of testi.xml to an article and returns, per article, its
            // occurrence count and absolute page, sorted by count, highest first.
            var res = new Dictionary<Articolo, int[]>();

            var path = System.IO.Path.Combine(Path, "testi.xml");

            // Search terms of fewer than three characters, or a missing testi.xml, return an empty
            // result.
            if (search.Length > 2 && File.Exists(path))
            {
                try
                {
                    XDocument xdoc = XDocument.Load(path);

                    var pgEls =
                        from parentEl in xdoc.Descendants("pagina")
                        select parentEl;

                    foreach (XElement pageEl in pgEls)
                    {
                        int count = 0;

                        var childEls =
                            from childEl in pageEl.Descendants("textFrame")
                            select childEl;

                        foreach (var childEl in childEls)
                        {
                            // Splitting on the term counts non-overlapping, case-insensitive
                            // matches: "la casa e la" split on "la" gives 3 parts, so 2
                            // occurrences, and "aaaa" split on "aa" also gives 2.
                            count += childEl.Value.ToLower().Split(new string[] { search.ToLower() }, StringSplitOptions.None).Count() - 1;
                        }

                        if (count > 0)
                        {
                            var docID = XMLUtils.GetStringValue(pageEl.Attribute("idDocumento"));
                            Documento doc = null;
                            // Pages without idDocumento belong to the first document, so Documenti
                            // must already be loaded and non-empty, otherwise the exception lands
                            // in the catch.
                            if (docID == "")
                            {
                                doc = Documenti[0];
                            }
                            else
                            {
                                doc = Documenti.Where(d => d.ID == docID).FirstOrDefault();
                            }

                            // An unknown document ID or unmatched percorso gives a null article
                            // and the page is skipped.
                            var art = doc?.Articoli.Where(a => a.Path == XMLUtils.GetStringValue(pageEl.Attribute("percorso"))).FirstOrDefault();

                            if (art != null)
                            {
                                int paginaAssoluto;
                                // When paginaAssoluto is absent or not an integer, the article's
                                // own Index is used as its page.
                                if (!int.TryParse(XMLUtils.GetStringValue(pageEl.Attribute("paginaAssoluto")), out paginaAssoluto))
                                    paginaAssoluto = art.Index;

                                // Add throws if two pages resolve to the same article; the catch
                                // logs it and keeps only the results gathered before that page.
                                res.Add(art, new int[] { count, paginaAssoluto });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("Errore lettura file testi.xml", ex.Message);
                }
            }

            if (res.Count > 0)
            {
                // Rebuilds the dictionary from the sorted sequence so entries are inserted in
                // descending order of occurrence count.
                res = res.OrderByDescending(x => x.Value[0]).ToDictionary(x => x.Key, x => x.Value);
            }

            return res;
        }

        /// <summary>
        /// An empty id returns the first document, an unknown id returns null, and an empty list
        /// returns null; Documenti must not be null.
        /// </summary>
        public Documento GetDocumento(string id = "")
        {
            if (Documenti.Count == 0)
            {
                return null;
            }

            if (id == "")
            {
                return Documenti[0];
            }
            return Documenti.Where(d => d.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Walks documents in order, subtracting earlier article counts: with documents of 4 and 6
        /// articles, page 5 fails 5&lt;4, sets tot to 4, passes 5&lt;10 and returns the second
        /// document with page 1.
        /// </summary>
        public KeyValuePair<string, int> AbsoluteToRelativePage(int page)
        {
            if (IsPDF)
            {
                return new KeyValuePair<string, int>(Documenti.First().ID, page);
            }

            int tot = 0;

            foreach (var doc in Documenti)
            {
                if (page < (tot + doc.Articoli.Count))
                {
                    return new KeyValuePair<string, int>(doc.ID, (page - tot));
                }

                tot += doc.Articoli.Count;
            }

            // Pages beyond the total fall back to the first document with the page unchanged; a
            // PDF always maps to its only document that way too.
            return new KeyValuePair<string, int>(Documenti.First().ID, page);
        }

        /// <summary>
        /// Inverse of AbsoluteToRelativePage: with documents of 4 and 6 articles, page 1 of the
        /// second document returns 1+4=5.
        /// </summary>
        public int RelativeToAbsolutePage(string docID, int page)
        { 
            if (IsPDF)
            {
                return page;
            }

            var doc = Documenti.Where(d => d.ID == docID).FirstOrDefault();
            // An unknown ID, or a document whose ID is empty, leaves the page as given.
            if (doc == null || doc.ID == "")
            {
                return page;
            }

            // The document's position in the list is how many earlier documents' article counts
            // get added.
            int tot = Documenti.IndexOf(doc);

            for (int i = 0; i < tot; i++)
            {
                page += Documenti[i].Articoli.Count;
            }

            return page;
        }
    }

    public class SearchDocResult
    {
        public Articolo Articolo { get; set; }
        public int Count { get; set; }
        public int Pagina { get; set; }
        public string PaginaAbs { get; set; }
    }

    /// <summary>
    /// Target of a jump to another publication, holding its file name, folder, document and page.
    /// </summary>
    public class PubNav
    {
        public string Pubblicazione { get; set; }
        public string IdPubblicazione { get; set; }
        public int Pagina { get; set; }
        public string Cartella { get; set; }
        public string IdDocumento { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Packs the four strings into a goToPub element so both constructors share the same
        /// parsing in Init.
        /// </summary>
        public PubNav(string pub, string doc, string dir, string page)
        {
            var node = new XElement("goToPub");

            node.SetAttributeValue("pub", pub);
            node.SetAttributeValue("idDocumento", doc);
            node.SetAttributeValue("cartella", dir);
            node.SetAttributeValue("pag", page);

            Init(node);
        }

        public PubNav(XElement node)
        {
            Init(node);
        }

        void Init(XElement node)
        {
            var pub = XMLUtils.GetStringValue(node.Attribute("pub"));

            // Non-PDF names get their extension replaced by .mbp, so "rivista.zip" becomes
            // "rivista.mbp", while "Guida.PDF" stays as is because the comparison is lower-cased.
            if (System.IO.Path.GetExtension(pub).ToLower() != ".pdf")
                pub = System.IO.Path.GetFileNameWithoutExtension(pub) + ".mbp";

            this.Pubblicazione = pub;
            // Keeps the attribute exactly as written, unlike Pubblicazione, whose extension may
            // have been rewritten.
            this.IdPubblicazione = XMLUtils.GetStringValue(node.Attribute("pub"));
            this.Pagina = XMLUtils.GetIntValue(node.Attribute("pag"));
            this.Cartella = XMLUtils.GetStringValue(node.Attribute("cartella"));
            this.IdDocumento = XMLUtils.GetStringValue(node.Attribute("idDocumento"));
            // With cartella "arch" and pub "rivista.mbp" the result is "arch", the platform
            // separator, then "rivista.mb".
            this.Url = System.IO.Path.Combine(Cartella, System.IO.Path.GetFileNameWithoutExtension(pub)) + ".mb";
        }
    }

    /// <summary>
    /// Scroll command read from one XML element; a missing step gives whatever GetIntValue returns
    /// for an absent attribute.
    /// </summary>
    public class ScrollControl
    {
        public string Action { get; set; }
        public string Reference { get; set; }
        public string Direction { get; set; }
        public int Step { get; set; }

        public ScrollControl(XElement node)
        {
            Action = XMLUtils.GetStringValue(node.Attribute("action"));
            Reference = XMLUtils.GetStringValue(node.Attribute("ref"));
            Direction = XMLUtils.GetStringValue(node.Attribute("direction"));
            Step = XMLUtils.GetIntValue(node.Attribute("step"));

            if (Action == "")
                Action = "scroll"; //default action
        }
    }

    /// <summary>
    /// Scrollable area of a page: scroll and zoom settings, its child objects and an optional
    /// background taken from an image or sfondo element.
    /// </summary>
    public class Scroller
    {
        public string AnalyticsName { get; set; }
        public string Sfondo { get; set; }
        public SfondoType TipoSfondo { get; set; }
        public float[] SfondoSize { get; set; }
        public bool Scroll { get; set; }
        public bool ZoomEnable { get; set; }
        public float Zoom { get; set; }
        public float ZoomMin { get; set; }
        public float ZoomMax { get; set; }
        public int BackgroundColor { get; set; }
        public float ContentX { get; set; }
        public float ContentY { get; set; }
        public bool PopUp { get; set; }
        public bool MantieniPopUp { get; set; }
        public bool Visible { get; set; }
        public bool Paging { get; set; }
        public float ZoomAndroid { get; set; }
        public string SfondoPreview { get; set; }
        public List<Oggetto> Oggetti { get; set; }


        public Scroller(XElement node)
        {
            Scroll = XMLUtils.GetBoolValue(node.Attribute("scrollerAbilitato"));

            ZoomEnable = XMLUtils.GetBoolValue(node.Attribute("scrollerZoomAbilitato"));
            ZoomMin = XMLUtils.GetFloatValue(node.Attribute("scrollerZoomMin"));
            ZoomMax = XMLUtils.GetFloatValue(node.Attribute("scrollerZoomMax"));
            Zoom = XMLUtils.GetFloatValue(node.Attribute("scrollerZoomDef"));

            ContentX = XMLUtils.GetFloatValue(node.Attribute("contentX"));
            ContentY = XMLUtils.GetFloatValue(node.Attribute("contentY"));

            PopUp = XMLUtils.GetBoolValue(node.Attribute("popUp"));
            Visible = XMLUtils.GetBoolValue(node.Attribute("visible"));
            Paging = XMLUtils.GetBoolValue(node.Attribute("paging"));
            ZoomAndroid = XMLUtils.GetFloatValue(node.Attribute("zoomAnd"));

            MantieniPopUp = XMLUtils.GetBoolValue(node.Attribute("mantieniPopUp"));

            // Child objects are read through Articolo's parser, so scroller contents follow the
            // same rules as article contents.
            this.Oggetti = Articolo.GetOggetti(node, 1);

            // An image element wins over sfondo; in that branch SfondoPreview and SfondoSize stay
            // null.
            if (node.Element("image") != null)
            {
                Sfondo = XMLUtils.GetStringValue(node.Element("image").Attribute("link"));

                TipoSfondo = SfondoType.IMG;
            }
            else if (node.Element("sfondo") != null)
            {
                Sfondo = XMLUtils.GetStringValue(node.Element("sfondo").Attribute("link"));
                SfondoPreview = XMLUtils.GetStringValue(node.Element("sfondo").Attribute("preview"));
                // Upper-casing lets "pdf" or "jpg" match; any other type leaves TipoSfondo at its
                // default enum value while Sfondo is still set.
                var type = XMLUtils.GetStringValue(node.Element("sfondo").Attribute("type")).ToUpper();

                if (type == "PDF")
                {
                    TipoSfondo = SfondoType.PDF;
                }
                else if (type == "PNG" || type == "JPG")
                {
                    TipoSfondo = SfondoType.IMG;
                }

                // Size is stored as width then height, from the sfondo element's attributes.
                SfondoSize = new float[] { 
                    XMLUtils.GetFloatValue(node.Element("sfondo").Attribute("width")), 
                    XMLUtils.GetFloatValue(node.Element("sfondo").Attribute("height")) };
            }
        }
    }
}
