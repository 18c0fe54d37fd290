/*
 * Models a product read from the id, nome, prezzo and quantita attributes of an XML element
 * through XMLUtils; the XML constructor clamps a negative price to zero.
 */
using System;
using System.Xml.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace TorroVel
{
	public class Prodotto
	{
		public string Id { get; set; }

		public string Nome { get; set; }

		public float Prezzo { get; set; }

		public int Quantita { get; set; } 


		public Prodotto ()
		{
		}

		public Prodotto(XElement node)
		{
			Id = XMLUtils.GetStringValue (node.Attribute ("id"));
			Nome = XMLUtils.GetStringValue (node.Attribute ("nome"));
			Prezzo = XMLUtils.GetFloatValue (node.Attribute ("prezzo"));
			Quantita = XMLUtils.GetIntValue (node.Attribute ("quantita"));

			if (Prezzo < 0f) {
				Prezzo = 0f;
			}
		}

	}



}
