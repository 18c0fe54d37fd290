/*
 * Holds an embedded video reference read from an XML element's youtube, vimeo and popup
 * attributes; the parameterless constructor leaves all three at their defaults.
 */
using System;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TorroVel
{
	public class VideoEmbed
	{
		public string YoutubeID { get; set; }
		public string VimeoID{ get; set; }

		public bool PopUp { get; set; }


		public VideoEmbed ()
		{
		}

		public VideoEmbed (XElement node)
		{
			YoutubeID = XMLUtils.GetStringValue (node.Attribute ("youtube"));
			VimeoID = XMLUtils.GetStringValue (node.Attribute ("vimeo"));
			PopUp = XMLUtils.GetBoolValue(node.Attribute ("popup"));
		}
	}
}
