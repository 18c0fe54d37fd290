/*
 * Holds one ordered product read from a prodotto node (id, name, price and quantity); a negative
 * price is raised to 0, so -3.5 becomes 0 and adds nothing to Ordine.Totale.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
	public class Prodotto
	{
		public string Id 
		{
			get;
			set;
		}

		public string Nome
		{
			get;
			set;
		}

		public float Prezzo
		{
			get;
			set;
		}

		public int Quantita
		{
			get;
			set;
		}

		public Prodotto ()
		{
		}
		
		public Prodotto (XElement node)
		{
			Id = XMLUtils.GetStringValue (node.Attribute("id"));
			Nome = XMLUtils.GetStringValue (node.Attribute("nome"));
			Prezzo = XMLUtils.GetFloatValue (node.Attribute("prezzo"));
			Quantita = XMLUtils.GetIntValue (node.Attribute("quantita"));
			// evita prezzi negativi
			if (Prezzo < 0) {
				Prezzo = 0;
			}
		}
	}
}
