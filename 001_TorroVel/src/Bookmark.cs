/*
 * Builds a bookmark record from the attributes of an XML element, stripping ".mbp" from the
 * document and publication names. It also gives a page label that prefers the absolute page when
 * that page is above zero.
 */
using System;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TorroVel
{
    public class Bookmark
    {
        public string Pubblicazione{ get; set; }

        public string Documento{ get; set; }

        public string Titolo{ get; set; }

        public int Pagina { get; set; }

        public int PaginaAbs { get; set; }

        /// <summary>
        /// Label for the page: PaginaAbs when above zero, otherwise Pagina. For example, PaginaAbs
        /// 0 with Pagina 7 gives "7".
        /// </summary>
        public string LabelPage
        {
            get
            {
                if (this.PaginaAbs > 0)
                    return this.PaginaAbs.ToString();
                return this.Pagina.ToString();
            }
        }

        public Bookmark()
        {


        }

        public Bookmark(XElement node)
        {
            Documento = XMLUtils.GetStringValue(node.Attribute("documento")).Replace(".mbp", ""); ;
            Titolo = XMLUtils.GetStringValue(node.Attribute("titolo"));
            Pagina = XMLUtils.GetIntValue(node.Attribute("pagina"));
            PaginaAbs = XMLUtils.GetIntValue(node.Attribute("paginaAssoluto"));
        
            // retro compatibilità, this.Pagina potrebbe essere stato aggiornato nel db al valore assoluto
            if (node.Attribute("paginaAssoluto") != null)
            {
                PaginaAbs = XMLUtils.GetIntValue(node.Attribute("paginaAssoluto"));
            }
            else
            {
                // With no paginaAssoluto attribute, the relative page fills the absolute one. So
                // pagina=12 alone gives PaginaAbs 12, and LabelPage then shows "12".
                PaginaAbs = Pagina;
            }

            // Without a pubblicazione attribute, the bookmark is tied to its own document, so
            // Pubblicazione takes the already stripped Documento.
            if (node.Attribute("pubblicazione") != null)
                this.Pubblicazione = XMLUtils.GetStringValue(node.Attribute("pubblicazione")).Replace(".mbp", "");
            else
                this.Pubblicazione = this.Documento;
        }

    }
}
