/*
 * Reads one sharing entry from an XML element's social, link and image attributes into string
 * properties through XMLUtils.
 */
using System;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TorroVel
{
	public class SocialSharing
	{
		public string Social { get; set; }
		public string Link{ get; set; }
		public string Image { get; set; }
		
		public SocialSharing (XElement node)
		{
			Social = XMLUtils.GetStringValue (node.Attribute ("social"));
			Link = XMLUtils.GetStringValue (node.Attribute ("link"));
			Image = XMLUtils.GetStringValue (node.Attribute ("image"));
		}
	}
}
