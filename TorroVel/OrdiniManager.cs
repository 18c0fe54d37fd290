/*
 * Stores orders in ordini.xml, in the parent of the notes folder, as ordine elements with prodotto
 * children under root/ordini. Nothing is cached: every method loads the file from disk, and
 * AddOrdine and DeleteOrdine save it right away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
  public class OrdiniManager
  {
    private String _XFilePath;

    public OrdiniManager()
    {
      var sPath = System.IO.Path.Combine(DataManager.Get<ISettingsManager>().Settings.NotePath, "..");
      _XFilePath = Path.Combine(sPath, "ordini.xml");

      // Only creates the empty skeleton; an existing file is kept as it is.
      if (!File.Exists(_XFilePath))
      {
        XDocument xmlDoc = new XDocument();
        XElement root = new XElement("root");
        root.Add(new XElement("ordini"));
        xmlDoc.Add(root);
        xmlDoc.Save(_XFilePath);
      }
    }

    public List<Ordine> GetOrdini()
    {
      var xmlDoc = XDocument.Load(_XFilePath);

      var result = new List<Ordine>();

      // Newest date first, then higher id first, so two orders with the same date list id 5 before
      // id 4.
      foreach (var item in from ordine in xmlDoc.Descendants("ordine")
                           orderby XMLUtils.GetDateTimeValue(ordine.Attribute("data")) descending, XMLUtils.GetIntValue(ordine.Attribute("id")) descending
                           select ordine)
      {
        Ordine og = new Ordine(item);
        result.Add(og);
      }
      return result;
    }

    public int GetNewId()
    {
      var xmlDoc = XDocument.Load(_XFilePath);

      var ordini = xmlDoc.Descendants("ordine");
      int max = 0;
      // Max over an empty sequence throws, hence the count check. No orders gives 1, and ids 3 and
      // 7 give 8.
      if (ordini.Count() > 0)
        max = ordini.Max(x => (int)x.Attribute("id"));

      return max + 1;
    }
    public Ordine AddOrdine(string title, List<Prodotto> prodotti)
    {
      // The id comes from its own read of the file, and AddOrdine(Ordine) then loads the file
      // again to write the order.
      int id = GetNewId();

      var o = new Ordine();
      o.Id = id;
      o.Titolo = title;
      o.Data = DateTime.Now;
      o.Prodotti = prodotti;

      AddOrdine(o);

      return o;

    }

    public bool AddOrdine(Ordine order)
    {
      var xmlDoc = XDocument.Load(_XFilePath);

      XElement xordine = new XElement("ordine");
      xordine.Add(new XAttribute("id", order.Id));
      xordine.Add(new XAttribute("titolo", order.Titolo));
      // Only the day is stored, as dd-MM-yyyy, so the time part of DateTime.Now is dropped.
      xordine.Add(new XAttribute("data", order.Data.ToString("dd-MM-yyyy")));

      foreach (var p in order.Prodotti)
      {
        XElement xprod = new XElement("prodotto");
        xprod.Add(new XAttribute("id", p.Id));
        xprod.Add(new XAttribute("nome", p.Nome));
        xprod.Add(new XAttribute("prezzo", p.Prezzo));
        xprod.Add(new XAttribute("quantita", p.Quantita));

        xordine.Add(xprod);
      }

      xmlDoc.Descendants("ordini").First().Add(xordine);
      xmlDoc.Save(_XFilePath);
      return true;
    }

    public bool DeleteOrdine(int id)
    {
      var xmlDoc = XDocument.Load(_XFilePath);

      var res = xmlDoc.Descendants("ordine").Where(b => b.Attribute("id").Value == id.ToString());

      if (res.Count() == 0)
      {
        return false;
      }
      else
      {
        // Copied to a list before removal so the lazy query is not changed while it is walked. All
        // orders with that id are removed, and with none the file is not saved.
        foreach (var item in res.ToList())
        {
          item.Remove();
        }
      }
      xmlDoc.Save(_XFilePath);
      return true;
    }

    public Ordine GetOrdineByTitle(string title)
    {

      var xmlDoc = XDocument.Load(_XFilePath);

      // Returns the first order in document order with exactly that title, or null.
      var res = xmlDoc.Descendants("ordine").Where(b => XMLUtils.GetStringValue(b.Attribute("titolo")) == title);

      if (res.Count() == 0)
      {
        return null;
      }
      else
      {
        return new Ordine(res.First());
      }
    }


  }
}
