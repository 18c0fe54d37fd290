/*
 * Carries the playback options of an embedded video. They are read from XML attributes, or left at
 * their defaults by the parameterless constructor.
 */
using TorroVel;
using System.Xml.Linq;
using System;
using System.Web;

namespace TorroVel
{
	public class Video
	{
		public string AnalyticsName { get; set;}
		public string Link { get; set; }
		public string UrlStream { get; set; }
		public bool Fullscreen { get; set; }
		public bool Autoplay { get; set; }
		public bool PlayStopClick { get; set; }
		public bool Loop { get; set; }
		public int Delay { get; set; }

		public Video()
		{

		}

		public Video(XElement node)
		{
			// The link is URL-decoded, while urlStream is kept exactly as written.
			Link = HttpUtility.UrlDecode(XMLUtils.GetStringValue(node.Attribute("link")));
			UrlStream = XMLUtils.GetStringValue(node.Attribute("urlStream"));
			Fullscreen = XMLUtils.GetBoolValue(node.Attribute("fullScreen"));
			Autoplay = XMLUtils.GetBoolValue(node.Attribute("autoplay"));
			PlayStopClick = XMLUtils.GetBoolValue (node.Attribute ("playstopclick"));
			Loop = XMLUtils.GetBoolValue(node.Attribute("loop"));
			Delay = XMLUtils.GetIntValue (node.Attribute("delay"));
		}


	}
}
