/*
 * Builds a multi-state viewer configuration from an XML element. Playback, swipe, transition and
 * zoom options come from the element's attributes. Each nested stato element then becomes a Stato
 * holding its link and name, plus a zoom link when zoom is enabled. Stati keeps document order and
 * is empty when there is no stato element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorroVel
{
	public class Multistato
	{
		public string AnalyticsName { get; set; }
		public bool Autoplay { get; set; }
		public int Delay { get; set; }
		public bool PlayStopClick { get; set; }
		public bool Swipe { get; set; }
		public bool AutoRewind { get; set; }
		public int Loop { get; set; }

		public bool ZoomEnabled { get; set; }

		public bool SwipeContinuo { get; set; }
		public float GapSwipe { get; set; }

		public string Transition { get; set; }
		public int TransitionDuration { get; set; }
		public string TransitionDirection { get; set; }

		public string ZoomBackgroundColor { get; set; }
		public float ZoomBackgroundAlpha { get; set; }
		public float ZoomWidth { get; set; }
		public float ZoomHeight { get; set; }
		public float ZoomMax { get; set; }

		public List<Stato> Stati { get; set; }

		public Multistato() { }

		public Multistato(XElement node)
		{
            Autoplay = XMLUtils.GetBoolValue(node.Attribute("autoplay"));
			Delay = XMLUtils.GetIntValue(node.Attribute("delay"));
			PlayStopClick = XMLUtils.GetBoolValue(node.Attribute("playstopclick"));
			Swipe = XMLUtils.GetBoolValue(node.Attribute("swipe"));
			AutoRewind = XMLUtils.GetBoolValue(node.Attribute("autorewind"));
			Loop = XMLUtils.GetIntValue(node.Attribute("loop"));
			ZoomEnabled = XMLUtils.GetBoolValue(node.Attribute("zoomSpec"));
			SwipeContinuo = XMLUtils.GetBoolValue(node.Attribute("swipeContinuo"));
			GapSwipe = XMLUtils.GetFloatValue(node.Attribute("gapSwipeContinuo"));
			Transition = XMLUtils.GetStringValue(node.Attribute("transition"));
			TransitionDuration = XMLUtils.GetIntValue(node.Attribute("tansitionDuration"));
			TransitionDirection = XMLUtils.GetStringValue(node.Attribute("direction"));
			ZoomBackgroundColor = XMLUtils.GetStringValue(node.Attribute("zoomSpecColoreFondo"));
			ZoomBackgroundAlpha = XMLUtils.GetFloatValue(node.Attribute("zoomSpecAlphaFondo"));
			ZoomWidth = XMLUtils.GetFloatValue(node.Attribute("zoomSpecWidth"));
			ZoomHeight = XMLUtils.GetFloatValue(node.Attribute("zoomSpecHeigth"));
			ZoomMax = XMLUtils.GetFloatValue(node.Attribute("zoom"));
			// A zero or negative zoom becomes 1. For example, zoom="0" gives 1, while zoom="2.5"
			// stays 2.5.
			if (ZoomMax <= 0) { ZoomMax = 1; }

			Stati = new List<Stato>();
			// Descendants matches stato elements at any depth below node, not only direct
			// children, and returns them in document order.
			foreach (var stato in node.Descendants("stato"))
			{
				Stato newStato = new Stato();
				newStato.Path = XMLUtils.GetStringValue(stato.Attribute("link"));
				newStato.Name = XMLUtils.GetStringValue(stato.Attribute("name"));

				// With zoom off, ZoomPath stays null even when a linkZS attribute is present.
				if (ZoomEnabled)
				{
					newStato.ZoomPath = XMLUtils.GetStringValue(stato.Attribute("linkZS"));
				}

				Stati.Add(newStato);
			}
		}
	}

	/// <summary>
	/// One state of a Multistato: the link to its content, its name and an optional zoom link.
	/// </summary>
	public class Stato
	{
		public string Path { get; set; }
		public string Name { get; set; }
		public string ZoomPath { get; set; }

		public Stato() { }
	}

}
