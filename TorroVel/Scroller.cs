/*
 * Reads a scrollable area's settings from its element: scroll and zoom flags and limits, content
 * offset, popup and paging flags, nested objects and a background. The background comes from an
 * image child if there is one, otherwise from a sfondo child, whose type decides between PDF and
 * image. AnalyticsName is not read here; Oggetto assigns it after construction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorroVel
{
	public class Scroller
	{
		public string AnalyticsName { get; set; }
		public string Sfondo { get; set; }
		public SfondoType TipoSfondo { get; set; }
		public float[] SfondoSize { get; set; }
		public bool Scroll { get; set;  }
		public bool ZoomEnable { get;  set;  }
		public float Zoom { get; set; }
		public float ZoomMin { get;  set;  }
		public float ZoomMax { get;  set;  }
		public int BackgroundColor {get;set;}
		public float ContentX {get;set;}
		public float ContentY {get;set;}
		public bool PopUp {get;set;}
		public bool MantieniPopUp {get; set;}
		public bool Visible {get;set;}
		public bool Paging {get;set;}
		public float ZoomAndroid { get; set;  }
		public string SfondoPreview { get;set;}
		public List<Oggetto> Oggetti { get;set;}
		public Scroller(XElement node)
		{
			Scroll = XMLUtils.GetBoolValue (node.Attribute("scrollerAbilitato"));
			ZoomEnable = XMLUtils.GetBoolValue (node.Attribute("scrollerZoomAbilitato"));
			ZoomMin = XMLUtils.GetFloatValue (node.Attribute("scrollerZoomMin"));
			ZoomMax = XMLUtils.GetFloatValue (node.Attribute("scrollerZoomMax"));
			Zoom = XMLUtils.GetFloatValue (node.Attribute("scrollerZoomDef"));
			ContentX = XMLUtils.GetFloatValue (node.Attribute("contentX"));
			ContentY = XMLUtils.GetFloatValue (node.Attribute("contentY"));
			PopUp = XMLUtils.GetBoolValue (node.Attribute("popUp"));
			Visible = XMLUtils.GetBoolValue (node.Attribute("visible"));
			Paging = XMLUtils.GetBoolValue (node.Attribute("paging"));
			ZoomAndroid = XMLUtils.GetFloatValue (node.Attribute("zoomAnd"));
			MantieniPopUp = XMLUtils.GetBoolValue (node.Attribute ("mantieniPopUp"));
			// The nested objects are built by Articolo.GetOggetti with a fixed 1 as the second
			// argument.
			Oggetti = Articolo.GetOggetti (node, 1);
			// Sfondo
			if (node.Element("image") != null) {
				Sfondo = XMLUtils.GetStringValue (node.Element ("image").Attribute ("link"));
				TipoSfondo = SfondoType.IMG;
			} else if (node.Element ("sfondo") != null) {
				Sfondo = XMLUtils.GetStringValue (node.Element ("sfondo").Attribute ("link"));
				SfondoPreview = XMLUtils.GetStringValue (node.Element ("sfondo").Attribute ("preview"));
				// The type is upper-cased so "pdf" and "Pdf" both match. Any type other than PDF,
				// PNG or JPG leaves TipoSfondo at its default value.
				string t = XMLUtils.GetStringValue (node.Element ("sfondo").Attribute ("type")).ToUpper ();
				if (t == "PDF") {
					TipoSfondo = SfondoType.PDF;
				} else if (t == "PNG" || t == "JPG") {
					TipoSfondo = SfondoType.IMG;
				}
				// Holds the background's width first and its height second.
				SfondoSize = new float[] {
					XMLUtils.GetFloatValue (node.Element ("sfondo").Attribute ("width")),
					XMLUtils.GetFloatValue (node.Element ("sfondo").Attribute ("height"))
				};
			}

        }
    }
}
