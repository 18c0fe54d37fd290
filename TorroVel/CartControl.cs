/*
 * Reads a cart control from XML: the action and counter flag, plus a new Prodotto built from the
 * idProd, nome and prezzo attributes. The product's quantity always starts at 1.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
    public class CartControl
    {
        public string Action { get; set; }

        public bool Contatore { get; set; }

        public Prodotto Prodotto { get; set; }
        
        public CartControl(XElement node)
        {
            Action = XMLUtils.GetStringValue(node.Attribute("action"));
            Contatore = XMLUtils.GetBoolValue(node.Attribute("flagContatore"));
            this.Prodotto = new Prodotto();
            this.Prodotto.Id = XMLUtils.GetStringValue(node.Attribute("idProd"));
            this.Prodotto.Nome = XMLUtils.GetStringValue(node.Attribute("nome"));
            this.Prodotto.Prezzo = XMLUtils.GetFloatValue(node.Attribute("prezzo"));
            this.Prodotto.Quantita = 1;
        }
    }
}
