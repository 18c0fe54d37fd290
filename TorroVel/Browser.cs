using System;
using System.Xml.Linq;

namespace TorroVel
{
	/// <summary>
	/// Settings of an embedded web view.
	/// </summary>
	public class Browser
	{
		/// <summary>
		/// Url dello stream <c>browser</c>.
		/// </summary>
		/// <value>The URL.</value>
		public string UrlStream { get; set; }
		/// <summary>
		/// Autostart
		/// </summary>
		/// <value><c>true</c> if autostart; otherwise, <c>false</c>.</value>
		public bool Autostart { get; set; }
		/// <summary>
		/// Fullscreen
		/// </summary>
		/// <value><c>true</c> if fullscreen; otherwise, <c>false</c>.</value>
		public bool Fullscreen { get; set; }
		/// <summary>
		/// Disabilita scroll
		/// </summary>
		/// <value><c>true</c> if scroll disable; otherwise, <c>false</c>.</value>
		public bool ScrollDisable { get; set; }
		/// <summary>
		/// Attiva l'autohide della barra di navigazione
		/// </summary>
		/// <value><c>true</c> if automatic show hide; otherwise, <c>false</c>.</value>
		public bool HideBar { get; set; }
		/// <summary>
		/// Impacchetta il testo in relazione alla larghezza
		/// </summary>
		/// <value><c>true</c> if publishing layout; otherwise, <c>false</c>.</value>
		public bool PageFit { get; set; }
		/// <summary>
		/// Tipo
		/// </summary>
		/// <value>The tipo.</value>
		public string Tipo { get; set; }
		/// <summary>
		/// Html
		/// </summary>
		/// <value>The html.</value>
		public string HTML { get; set; }

		/// <summary>
		/// Defaults when there is no node: autostart, fullscreen and page fit on, type "web".
		/// </summary>
		public Browser ()
		{
			this.UrlStream = "";
			this.Autostart = true;
			this.Fullscreen = true;
			this.ScrollDisable = false;
			this.HideBar = false;
			this.PageFit = true;
			this.Tipo = "web";
			this.HTML = "";
		}

		/// <summary>
		/// Unlike the parameterless constructor, absent attributes here take whatever the Get
		/// helpers return, not the defaults above.
		/// </summary>
		public Browser(XElement node)
		{
			this.UrlStream = node.Attribute("urlStream").GetStringValue();
			this.Autostart = node.Attribute("autoStart").GetBoolValue();
			this.Fullscreen = node.Attribute("apriFullScreen").GetBoolValue();
			this.ScrollDisable = node.Attribute("disabilitaScroll").GetBoolValue();
			this.HideBar = node.Attribute("nascondiBarre").GetBoolValue();
			this.PageFit = node.Attribute("adatta").GetBoolValue();
			this.Tipo =  node.Attribute("tipo").GetStringValue();
			// A pdf type always fits the page, whatever adatta says.
			if(Tipo == "pdf"){
				this.PageFit = true;
			}
			// HTML is the text content of the node.
			this.HTML = node.Value;
		}
	}
}
