using System;
using System.Xml.Linq;

namespace TorroVel
{
	/// <summary>
	/// Collegamento.
	/// </summary>
	public class Collegamento
	{
		/// <summary>
		/// link.
		/// </summary>
		/// <value>The link.</value>
		public string Link { get; set;}
		/// <summary>
		/// Browser esterno.
		/// </summary>
		/// <value><c>true</c> if esterno; otherwise, <c>false</c>.</value>
		public bool Esterno { get; set; }
		/// <summary>
		/// Tipo.
		/// </summary>
		/// <value>The tipo.</value>
		public string Tipo { get;set ;}
		/// <summary>
		/// Impacchetta.
		/// </summary>
		/// <value><c>true</c> if page fit; otherwise, <c>false</c>.</value>
		public bool PageFit { get;set ;}


		/// <summary>
		/// Init the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public Collegamento(XElement node){
			// Link
			this.Link = node.Attribute("link").GetStringValue().Replace("&amp;", "&");
			// Tipo 
			this.Tipo = node.Attribute("tipo").GetStringValue ();
			// Impacchetta
			this.PageFit = node.Attribute("adatta").GetBoolValue ();
			// Browser esterno 
			this.Esterno = node.Attribute("esterno").GetBoolValue();
			// A pdf link always fits the page, whatever adatta says.
			if (Tipo == "pdf") {
				PageFit = true;
			}
			// A failing replace or an unparsable URL is only written to the console; Link then
			// keeps its value from above.
			try {
				// Se p un http mylibrary la dsotituisco con il codice utente per testare la personalità
				var url = Link.Replace ("!-TorroVelCodiceUtente-!", DataManager.Get<TorroVel.IPreferencesManager>().Preferences.DownloadUsername);
				// The placeholder is replaced with the download username, and the result is kept
				// only for http or https links.
				Uri uri = new Uri (url);
				if (uri.Scheme == "http" || uri.Scheme == "https")
					Link = url;
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
		}
	}
}
