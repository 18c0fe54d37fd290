/*
 * Builds an order from XML together with its products and derives two values from them: Totale,
 * the sum of price times quantity, and MailBody, an HTML summary that also pulls the orderer's
 * name and id from the stored preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
	public class Ordine
	{
		public int Id {
			get;
			set;
		}

		public string Titolo {
			get;
			set;
		}

		public bool Completato {
			get;
			set;
		}

		public DateTime Data {
			get;
			set;
		}

		public List<Prodotto> Prodotti {
			get;
			set;
		}

		public Ordine ()
		{
		}

		public Ordine (XElement node)
		{
			Id = XMLUtils.GetIntValue (node.Attribute ("id"));
			Titolo = XMLUtils.GetStringValue (node.Attribute ("titolo"));
			Completato = XMLUtils.GetBoolValue (node.Attribute ("completato"));
			Data = XMLUtils.GetDateTimeValue (node.Attribute ("data"));

			Prodotti = new List<Prodotto> ();
			// Descendants matches prodotto at any depth, not just direct children, and keeps
			// document order.
			var prodNodes = from b in node.Descendants ("prodotto")
			                select b;
			foreach (var prodNode in prodNodes) {
				var p = new Prodotto (prodNode);
				Prodotti.Add (p);
			}
		}
		public float Totale {
			get {
				// Example: prices 2.5 and 1 with quantities 4 and 3 give 2.5*4 + 1*3 = 13; an
				// empty product list gives 0.
				float t = Prodotti.Sum (p => p.Prezzo * p.Quantita);
				return t;
			}
		}

		public string MailBody {
			get {
				var body = "";
				body += "<h3>Ordine \"" + this.Titolo + "\"</h3>";
				body += "<h4>Ordinante</h4>";
				// The preferences manager is looked up each time the body is read, so the mail
				// shows the current cart user rather than the one present when the order was
				// built.
				body += "Nome: " + DataManager.Get<IPreferencesManager> ().Preferences.CartUserName + "<br />";
				body += "Identificativo: " + DataManager.Get<IPreferencesManager> ().Preferences.CartUserId + "<br />";
				body += "<h4>Prodotti</h4>";
				body += "<table>";
				foreach (var p in this.Prodotti) {
					body += "<tr>";
					// Cells run id, name, quantity, price; the price text uses the float's default
					// formatting for the current culture.
					body += "<td>" + p.Id + "</td><td>" + p.Nome + "</td><td>" + p.Quantita + "</td><td>" + p.Prezzo + " €</td>";
					body += "</tr>";
				}
				body += "</table>";
				return body;
			}
		}
	}
}
