/*
 * Holds a user note: identity, title, product code, text and page, font options for the editor,
 * and fields used when exporting. The XML constructor fills all of them from one element's
 * attributes and its text. Load and Reset later change only the text.
 */
using System.Xml.Linq;

namespace TorroVel
{
	public class NotaUtente
	{
			public string ID { get; set; }
			public string Titolo { get; set; }
			public string Codice { get; set; }

			public string Testo { get; set; }
			public int Pagina { get; set; }

			#region editor nota
			public bool Inline { get; set; }
			public string FontStyle { get; set; }
			public int FontSize { get; set; }
			public string FontType { get; set; }
            public string FontColor { get; set; }
            #endregion

			#region Export
			public string IdDocumento { get; set; }
			public string IdPubblicazione { get; set; }
			/// <summary>
			/// Unlike Pagina, this stays a string, so no number parsing is applied to the
			/// attribute.
			/// </summary>
			public string PaginaAbs { get; set; }
			public bool Globale { get; set; }
			#endregion

			public NotaUtente() { }

			public NotaUtente(XElement node)
			{
				ID = XMLUtils.GetStringValue(node.Attribute("id"));
				Titolo = XMLUtils.GetStringValue(node.Attribute("rifNota"));
				Codice = XMLUtils.GetStringValue(node.Attribute("codiceProdotto"));
				// XElement.Value joins the text of all descendant nodes, so any child markup
				// inside the note is flattened into plain text.
				Testo = node.Value;
				Pagina = XMLUtils.GetIntValue(node.Attribute("pagina"));

				#region editor nota
				Inline = XMLUtils.GetBoolValue(node.Attribute("inline"));
				FontStyle = XMLUtils.GetStringValue(node.Attribute("fontStyle"));
				FontSize = XMLUtils.GetIntValue(node.Attribute("fontSize"));
				FontType = XMLUtils.GetStringValue(node.Attribute("fontType"));
				FontColor = XMLUtils.GetStringValue(node.Attribute("fontColor"));
				#endregion

				#region Export
				IdDocumento = XMLUtils.GetStringValue(node.Attribute("idDocumento"));
				IdPubblicazione = XMLUtils.GetStringValue(node.Attribute("idPubblicazione"));
				PaginaAbs = XMLUtils.GetStringValue(node.Attribute("paginaAssoluto"));
				Globale = XMLUtils.GetBoolValue(node.Attribute("globale"));
				#endregion
			}

		public void Load(XElement node)
		{
			Testo = node.Value;
		}

		/// <summary>
		/// Clears only the text. The ID, page, font and export fields are kept.
		/// </summary>
		public void Reset()
		{
			Testo = "";
		}
	}
}
