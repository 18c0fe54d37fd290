/*
 * Holds one saved page marker read from a bookmark XML element. Missing absolute page and
 * publication values are filled from the relative page and document name, so every instance has a
 * usable key.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
	public class Bookmark
	{
		public string Pubblicazione { get; set; }
		public string Documento { get; set; }
		public string Titolo { get; set; }
		public int Pagina { get; set; }
		public int PaginaAbs { get; set; }

		/// <summary>
		/// Prefers the absolute page when it is positive; with PaginaAbs 0 and Pagina 5 it yields
		/// "5".
		/// </summary>
		public string LabelPage{
			get{
				if (PaginaAbs > 0)
					return PaginaAbs.ToString ();
				else
					return Pagina.ToString ();
			}
		}

		public Bookmark()
		{
		}

		public Bookmark(XElement node)
		{
			// The .mbp suffix is stripped so the name compares equal to publication IDs.
			Documento = XMLUtils.GetStringValue (node.Attribute ("documento")).Replace(".mbp", "");
			Titolo = XMLUtils.GetStringValue (node.Attribute ("titolo"));
			Pagina = XMLUtils.GetIntValue (node.Attribute ("pagina"));
			PaginaAbs = XMLUtils.GetIntValue (node.Attribute ("paginaAssoluto"));
			if (node.Attribute ("paginaAssoluto") != null)
				PaginaAbs = XMLUtils.GetIntValue (node.Attribute ("paginaAssoluto"));
			else
				PaginaAbs = Pagina;
			if (node.Attribute ("pubblicazione") != null)
				Pubblicazione = XMLUtils.GetStringValue (node.Attribute ("pubblicazione")).Replace(".mbp", "");
			else
				Pubblicazione = Documento;
		}
	}
}
