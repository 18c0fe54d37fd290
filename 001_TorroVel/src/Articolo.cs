/*
 * Builds a page model from an entry in the document index. The constructor reads the path and
 * title from that entry, then loads the page's own XML file from a folder named after the path.
 * From that file it takes the frame geometry, a background choice and a base value, and
 * LoadOggetti turns each obj element into an Oggetto. LoadOggetti logs and skips objects that fail
 * to parse, then moves each multistato or slider object so it comes no later than the navigation
 * object that refers to it by name. GetOggetti and GetOggettiFromXml are static alternatives that
 * build object lists without that reordering, and GetElements flattens every object's Elementi
 * values into one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Globalization;

namespace TorroVel
{
    public class Articolo
    {
        public int Index { get; set; }

        public string Titolo { get; set; }

        public string Path { get; set; }

        public string Sfondo { get; set; }

        public SfondoType TipoSfondo { get; set; }

        public string Base { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public List<Oggetto> Oggetti { get; set; }

        public string IdDocumento { get; set; }

        public Articolo() 
        {
        }

        /// <summary>
        /// index is the position the caller assigns. If the page XML file is missing, the
        /// constructor returns early, leaving the geometry at zero and Sfondo, Base and Oggetti
        /// null, so GetElements would throw on such a page.
        /// </summary>
        public Articolo(XElement artNode, int index, string docPath)
        {
            Index = index;
            Path = artNode.Element("path").Value;
            Titolo = artNode.Element("titolo").Value;

            // The page file lives at docPath/Path/Path.xml; for a Path of "p1" under "doc" that is
            // doc/p1/p1.xml.
            string xmlFilePath = System.IO.Path.Combine(docPath, Path);
                   xmlFilePath = System.IO.Path.Combine(xmlFilePath, Path + ".xml");

            if (!File.Exists(xmlFilePath))
                return;

            // From here artNode is the mb_articolo root of the page file, not the index entry. A
            // missing width, height, x or y attribute throws, and Documento.LoadArticoli catches
            // that.
            artNode = XDocument.Load(xmlFilePath).Element("mb_articolo");

            Width = Utils.GetFloatValue(artNode.Attribute("width").Value);
            Height = Utils.GetFloatValue(artNode.Attribute("height").Value);
            X = Utils.GetFloatValue(artNode.Attribute("x").Value);
            Y = Utils.GetFloatValue(artNode.Attribute("y").Value);

            // A sfondo.pdf in the page folder takes priority over any image background
            // attribute, and sfondo_200 is preferred over sfondo.
            if (File.Exists(System.IO.Path.Combine(docPath, Path, "sfondo.pdf")))
            {
                // Sfondo is stored relative to the document folder, unlike the full path tested
                // above.
                Sfondo = System.IO.Path.Combine(Path, "sfondo.pdf");
                TipoSfondo = SfondoType.PDF;
            }
            else if (artNode.Attribute("sfondo_200") != null)
            {
                Sfondo = artNode.Attribute("sfondo_200").Value;
                TipoSfondo = SfondoType.IMG;
            }
            else if (artNode.Attribute("sfondo") != null)
            {
                Sfondo = artNode.Attribute("sfondo").Value;
                TipoSfondo = SfondoType.IMG;
            }
            else 
            {
                // With no background, TipoSfondo keeps its default enum value.
                Sfondo = "";
            }

            if (artNode.Attribute("base") != null)
                Base = artNode.Attribute("base").Value;
            else
                Base = "";

            LoadOggetti(artNode, index); 
        }

        /// <summary>
        /// Expects the page root element; index is passed on to each Oggetto.
        /// </summary>
        void LoadOggetti(XElement artNode, int index) 
        {
            var objs = from o in artNode.Elements("obj")
                       select o;

            var appobjs = new List<Oggetto>();
            foreach (var o in objs)
            {
                try
                {
                    var obj = new Oggetto(o, index);
                    appobjs.Add(obj);
                }
                catch(Exception e)
                {
                    // A failed object is logged, with its name attribute when present, and left
                    // out of the list, so one bad obj does not stop the rest of the page loading.
                    string str = "Errore lettura tag oggetto: ";
                    if (o.Attribute("name") != null)
                        str += " '" + o.Attribute("name").Value + "'";
                    Utils.WriteLog(str, e.Message);
                }
            }

            /*
            Forzo le posizioni degli oggetti multistato nella lista in modo da farli leggere prima.
            Metto all'indietro tutti i multistato con stateNav trovato.
            */
            foreach (var multi in appobjs.Where(m => m.Elementi.ContainsKey("multistato")).ToList())
            {
                // il relativo stateNav
                var state = appobjs.FirstOrDefault(o => o.Elementi.ContainsKey("stateNav") && (o.Elementi["stateNav"] as StateNav).Reference == multi.Nome);
                // Only the first stateNav whose Reference equals this object's Nome is considered;
                // a multistato with no matching navigator keeps its position.
                if (state != null)
                {
                    int i1 = appobjs.IndexOf(multi);
                    int i2 = appobjs.IndexOf(state);
                    // When the navigator comes first, the multistato takes the navigator's index
                    // and pushes it one place later: with state at 1 and multi at 3, multi ends at
                    // 1 and state at 2. Removing multi first does not shift i2, because i2 is
                    // lower. The loop walks a ToList snapshot so the list can be edited while
                    // iterating.
                    if (i2 < i1)
                    {
                        appobjs.Remove(multi);
                        appobjs.Insert(i2, multi);
                    }

                }
            }

            // The same reordering is applied to slider objects and the slideNav that names them.
            // Because it runs after the multistato pass, a move here can shift positions set
            // there.
            foreach (var slide in appobjs.Where(m => m.Elementi.ContainsKey("slider")).ToList())
            {
                // il relativo slideNav
                var state = appobjs.FirstOrDefault(o => o.Elementi.ContainsKey("slideNav") && (o.Elementi["slideNav"] as SlideNav).Reference == slide.Nome);
                if (state != null)
                {
                    int i1 = appobjs.IndexOf(slide);
                    int i2 = appobjs.IndexOf(state);
                    if (i2 < i1)
                    {
                        appobjs.Remove(slide);
                        appobjs.Insert(i2, slide);
                    }
                }
            }

            foreach (var item in appobjs)
            {
                Console.WriteLine("OBJ: " + item.Nome);
            }

            artNode = null;
            Oggetti = appobjs;
        }

        /// <summary>
        /// Parses and logs the same way as LoadOggetti but returns the objects in document order,
        /// with no navigator reordering and without setting any Oggetti list.
        /// </summary>
        static public List<Oggetto> GetOggetti(XElement artNode, int index) 
        {
            var objs = from o in artNode.Elements("obj")
                        select o;

            var lstobjs = new List<Oggetto>();
            foreach (var o in objs)
            {
                try 
                {
                    var obj = new Oggetto(o, index);
                    lstobjs.Add(obj);
                }
                catch (Exception e)
                {
                    string str = "Errore lettura tag oggetto: ";
                    if (o.Attribute("name") != null)
                        str += " '" + o.Attribute("name").Value + "'";
                    Utils.WriteLog(str, e.Message);
                }
            }

            artNode = null;

            return lstobjs;
        }

        /// <summary>
        /// Searches all descendant obj elements, not only direct children. It fills only name,
        /// type, geometry and the raw element, without the Oggetto(XElement, int) parsing. Nothing
        /// is caught, so a missing attribute or an unparsable number throws out of the whole call.
        /// </summary>
        static public List<Oggetto> GetOggettiFromXml(XElement artNode)
        {
            var objs = from o in artNode.Descendants("obj")
                       select o;

            List<Oggetto> lstobjs = new List<Oggetto>();

            Oggetto obj;
            foreach (var o in objs)
            {
                obj = new Oggetto();
                obj.Nome = o.Attribute("name").Value;
                obj.Tipo = o.Attribute("type").Value;
                // A cloned culture with '.' as the decimal separator makes "12.5" parse as 12.5
                // even where the current culture uses a comma.
                CultureInfo cul = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                    cul.NumberFormat.NumberDecimalSeparator = ".";
                obj.X = float.Parse(o.Attribute("x").Value, NumberStyles.Any, cul);
                obj.Y = float.Parse(o.Attribute("y").Value, NumberStyles.Any, cul);
                obj.Width = float.Parse(o.Attribute("width").Value, NumberStyles.Any, cul);
                obj.Height = float.Parse(o.Attribute("height").Value, NumberStyles.Any, cul);

                obj.Xml = o;
                lstobjs.Add(obj);
            }

            return lstobjs;
        }

        /// <summary>
        /// Concatenates each object's Elementi values in object order, so the order set in
        /// LoadOggetti carries over; throws if Oggetti was never set.
        /// </summary>
        public List<object> GetElements() 
        {
            List<object> elements = new List<object>();

            foreach (var oggetto in Oggetti)
            {
                elements.AddRange(oggetto.Elementi.Values.ToArray());
            }

            return elements;
        }
    }
}
