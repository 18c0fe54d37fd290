/*
 * Describes a jump to another publication. Both constructors end in Init, which reads pub, pag,
 * cartella and idDocumento from a goToPub element and derives the local file name and path. The
 * string constructor builds that element itself, so both construction paths share one parser.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace TorroVel
{
    public class PubNav
    {
        public string Pubblicazione { get; set; }
        public string IdPubblicazione { get; set; }
        public int Pagina { get; set; }
        public string Cartella { get; set; }
		public string IdDocumento { get; set; }
        public string Url { get; set; }

        public PubNav (string pub, string doc, string dir, string page)
        {
            XElement x = new XElement ("goToPub");
            x.SetAttributeValue ("pub", pub);
            x.SetAttributeValue("idDocumento", doc);
            x.SetAttributeValue ("cartella", dir);
            x.SetAttributeValue ("pag", page);
            Init (x);
        }

        public PubNav(XElement node)
        {
            Init(node);
        }
		private void Init(XElement node)
		{
			string pub = XMLUtils.GetStringValue (node.Attribute ("pub"));
			// A name that does not end in ".pdf" (case-insensitive) gets its extension replaced by
			// ".mbp": "rivista.zip" becomes "rivista.mbp", and "cat.PDF" is kept. IdPubblicazione
			// keeps the raw attribute.
			if (Path.GetExtension (pub).ToLower () != ".pdf") {
				pub = Path.GetFileNameWithoutExtension (pub) + ".mbp";
			}
			this.Pubblicazione = pub;
			IdPubblicazione = XMLUtils.GetStringValue (node.Attribute ("pub"));
            Pagina = XMLUtils.GetIntValue(node.Attribute("pag"));
            Cartella = XMLUtils.GetStringValue(node.Attribute("cartella"));
            IdDocumento = XMLUtils.GetStringValue (node.Attribute ("idDocumento"));
            // cartella "docs" with pub "rivista.zip" gives "docs/rivista.mb" when the directory
            // separator is "/".
            Url = Path.Combine(Cartella, Path.GetFileNameWithoutExtension(pub)) + ".mb";
        }
	}
}
