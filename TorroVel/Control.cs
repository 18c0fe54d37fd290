using System;
using System.Xml.Linq;
using System.Web;

namespace TorroVel
{
	/// <summary>
	/// Control.
	/// </summary>
	/// <remarks>Controllo di un generico oggetto video/audio</remarks>
	public class Control
	{
		/// <summary>
		/// Reference.
		/// </summary>
		/// <value>The reference.</value>
		public string Reference { get; set;}
		/// <summary>
		/// Azione
		/// </summary>
		/// <value>The azione.</value>
		public string Azione { get; set; }
		/// <summary>
		/// Tipo.
		/// </summary>
		/// <value>The tipo.</value>
		public string Tipo { get;set; }

		/// <summary>
		/// Init the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public Control(XElement node){
			this.Reference = node.Attribute("ref").GetStringValue ();
			this.Azione = node.Attribute("azione").GetStringValue ();
			// Any node other than audioControl is taken as a video control.
			if (node.Name == "audioControl")
				Tipo = "audio";
			else
				Tipo = "video";
		}

	}
}
