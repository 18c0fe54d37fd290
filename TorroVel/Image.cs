using System;
using System.Xml.Linq;
using System.Web;

namespace TorroVel
{
	/// <summary>
	/// Image object settings; BackgroundColor is not read from the node.
	/// </summary>
	public class Image
	{	
		/// <summary>
		/// Link.
		/// </summary>
		/// <value>The link.</value>
		public string Link { get; set;}
		/// <summary>
		/// Url stream
		/// </summary>
		/// <value>The URL stream.</value>
		public string UrlStream { get; set; }
		/// <summary>
		/// Colore di sfondo
		/// </summary>
		/// <value>The color of the background.</value>
		public int BackgroundColor { get; set; }
		/// <summary>
		/// Link premuto
		/// </summary>
		/// <value>Le link pressed.</value>
		public string LinkPressed { get; set; }

		/// <summary>
		/// Init the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public Image(XElement node){
			
			// Link
			this.Link = HttpUtility.UrlDecode(node.Attribute("link").GetStringValue());
			// Url stream
			this.UrlStream = node.Attribute("urlStream").GetStringValue();
			// Link Premuto
			this.LinkPressed = HttpUtility.UrlDecode(node.Attribute("linkPressed").GetStringValue());
		}
	}
}
