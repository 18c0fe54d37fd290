/*
 * Describes a zoom area read from XML and normalizes its zoom factor and background alpha to
 * usable values; a zoom of zero or less becomes 1.
 */
using TorroVel;
using System.Web;
using System.Xml.Linq;

namespace TorroVel
{
	public class ZoomSpecifico
	{
		public string Link { get; set; }
		public string BackgroundColor { get; set;}
		public float BackgroundAlpha { get; set;}
		public float Width { get; set;}
		public float Height { get; set;}
		public float Zoom { get; set;}

		public ZoomSpecifico (XElement node = null)
		{
			// Without a node every property keeps its default, so Zoom and BackgroundAlpha stay 0
			// and skip the normalization below.
			if (node == null)
				return;
			Link = HttpUtility.UrlDecode(XMLUtils.GetStringValue(node.Attribute("link")));
			BackgroundColor = XMLUtils.GetStringValue (node.Attribute ("coloreFondo"));
			Width = XMLUtils.GetFloatValue (node.Attribute ("width"));
			Height = XMLUtils.GetFloatValue (node.Attribute ("height"));
			Zoom = XMLUtils.GetFloatValue (node.Attribute ("zoom"));
			if (Zoom <= 0)
				Zoom = 1;
			float alpha = XMLUtils.GetFloatValue (node.Attribute ("alphaFondo"));
			// Alpha outside the range from 0 up to just under 1 becomes 1: 0.4 stays, while 1.5 or
			// -0.2 become 1.
			if (alpha >= 0 && alpha < 1)
				BackgroundAlpha = alpha;
			else
				BackgroundAlpha = 1;
		}
	}
}
