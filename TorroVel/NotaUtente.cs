/*
 * Builds a user note from an XML element: the constructor maps its attributes onto properties
 * through the GetStringValue, GetIntValue and GetBoolValue helpers and takes the element text as
 * the body. Load and Reset change only Testo.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
	public class NotaUtente
	{
		public string ID { get;set;}
		public string Titolo { get; set; }
		public string Codice { get; set; }
		public string Testo { get; set; }
		public int Pagina { get; set; }
		public bool Inline { get; set; }
		public string FontStyle { get; set; }
		public int FontSize { get; set; }
		public string FontType { get; set; }
		public string FontColor { get; set; }
		public string IdDocumento { get; set; }
		public string IdPubblicazione { get; set; }
		public string PaginaAbs { get; set; }
		public bool Globale { get; set; }

		public NotaUtente ()
		{
		}
		public NotaUtente(XElement node)
		{
			ID = node.Attribute ("id").GetStringValue();
			// Titolo is read from the rifNota attribute, not from an attribute named after the
			// title.
			Titolo = node.Attribute ("rifNota").GetStringValue();
			Codice = node.Attribute ("codiceProdotto").GetStringValue();
			// XElement.Value joins the text of all descendant nodes, so nested markup in the note
			// is flattened to plain text.
			Testo = node.Value;
			Pagina = node.Attribute ("pagina").GetIntValue();
			Inline = node.Attribute ("inline").GetBoolValue();
			FontStyle = node.Attribute ("fontStyle").GetStringValue();
			FontSize = node.Attribute ("fontSize").GetIntValue();
			FontType = node.Attribute ("fontType").GetStringValue();
			FontColor = node.Attribute ("fontColor").GetStringValue();
			IdDocumento = node.Attribute ("idDocumento").GetStringValue();
			IdPubblicazione = node.Attribute ("idPubblicazione").GetStringValue();
			// PaginaAbs stays a string, unlike Pagina, which is parsed as an int.
			PaginaAbs = node.Attribute ("paginaAssoluto").GetStringValue();
			Globale = node.Attribute ("globale").GetBoolValue();

		}
		public void Load(XElement node)
		{
			Testo = node.Value;
		}

		public void Reset() {
			Testo = "";
		}
	}
}
