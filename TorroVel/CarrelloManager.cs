/*
 * Keeps a shopping cart in carrello.xml, one folder above the notes path. Each product is a
 * prodotto element under root/carrello, with id, nome, prezzo and quantita attributes. The
 * constructor creates the file with an empty cart when it is missing. Every other method reloads
 * the file and works on that fresh document, saving it back after a change, so nothing is cached
 * between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
    public class CarrelloManager
    {
        private string _XFilePath;

        public CarrelloManager()
        {
            string books = Path.Combine(DataManager.Get<ISettingsManager>().Settings.NotePath, "..");
            _XFilePath = Path.Combine(books, "carrello.xml");

            if (!File.Exists(_XFilePath))
            {
                XDocument doc = new XDocument();
                XElement root = new XElement("root");
                root.Add(new XElement("carrello"));
                doc.Add(root);

                doc.Save(_XFilePath);
            }

        }

        public List<Prodotto> GetProdotti()
        {
            XDocument doc = XDocument.Load(_XFilePath);
            List<Prodotto> prods = new List<Prodotto>();
            // Products come back ordered by their nome attribute, not by file order.
            foreach (XElement xprod in doc.Descendants("prodotto").OrderBy(b => XMLUtils.GetStringValue(b.Attribute("nome"))))
            {
                Prodotto prod = new Prodotto(xprod);
                prods.Add(prod);
            }
            return prods;
        }

        public Prodotto GetProdotto(string id)
        {
            XDocument doc = XDocument.Load(_XFilePath);
            // Matches on the id attribute's Value, so each prodotto element is expected to carry
            // an id. Only the first match is returned.
            IEnumerable<XElement> xprods = doc.Descendants("prodotto").Where(b => b.Attribute("id").Value == id);

            if (xprods.Count() == 0)
                return null;

            Prodotto prod = new Prodotto(xprods.First());
            return prod;
        }

        public bool AddProdotto(Prodotto prod)
        {
            XDocument doc = XDocument.Load(_XFilePath);
            IEnumerable<XElement> xprods = doc.Descendants("prodotto").Where(b => b.Attribute("id").Value == prod.Id);

            // A new id is appended to the first carrello element. An existing id keeps its node
            // and adds to its quantity: 2 stored plus 3 added gives 5.
            if (xprods.Count() == 0)
            {
                XElement node = new XElement("prodotto");
                node.Add(new XAttribute("id", prod.Id));
                node.Add(new XAttribute("nome", prod.Nome));
                node.Add(new XAttribute("prezzo", prod.Prezzo));
                node.Add(new XAttribute("quantita", prod.Quantita));
                doc.Descendants("carrello").First().Add(node);
                doc.Save(_XFilePath);
            }
            else
            {
                var node = xprods.First();
                int qnt = XMLUtils.GetIntValue(node.Attribute("quantita"));
                node.Attribute("quantita").Value = (qnt + prod.Quantita).ToString();
                doc.Save(_XFilePath);
            }

            // Returns true on both the insert path and the merge path.
            return true;
        }

        public bool DeleteProdotto(Prodotto prod)
        {
            XDocument doc = XDocument.Load(_XFilePath);
            IEnumerable<XElement> xprods = doc.Descendants("prodotto").Where(b => b.Attribute("id").Value == prod.Id);

            if (xprods.Count() == 0)
            {
                return false;
            }

            // ToList copies the matches first, because removing nodes while the lazy query still
            // walks Descendants would change the sequence under enumeration. Every node with that
            // id is removed.
            foreach (XElement node in xprods.ToList())
            {
                node.Remove();
            }

            doc.Save(_XFilePath);
            return true;
        }

        public bool SetQuantita(Prodotto prod, int qnt)
        {
            XDocument doc = XDocument.Load(_XFilePath);
            IEnumerable<XElement> xprods = doc.Descendants("prodotto").Where(b => b.Attribute("id").Value == prod.Id);
            // Only the first node with the id is updated. An unknown id changes nothing, and the
            // method still returns true.
            if (xprods.Count() > 0)
            {
                var node = xprods.First();
                node.Attribute("quantita").Value = qnt.ToString();
                doc.Save(_XFilePath);
            }

            return true;
        }

        /// <summary>
        /// Sums quantity times price over a freshly loaded cart. Two items at 4.5 plus one at 3
        /// gives 12.
        /// </summary>
        public double GetTotal()
        {
            double total = 0;
            foreach (Prodotto prod in this.GetProdotti())
            {
                total += prod.Quantita * prod.Prezzo;
            }
            return total;
        }

        public void Clear()
        {
            XDocument doc = XDocument.Load(_XFilePath);
            // The file is saved only when there was at least one product to remove.
            if (doc.Descendants("prodotto").Count() > 0)
            {
                doc.Descendants("prodotto").Remove();
                doc.Save(_XFilePath);
            }
        }

    }
}
