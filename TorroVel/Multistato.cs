using System;
using System.Xml.Linq;
using System.Collections.Generic;

namespace TorroVel
{
	/// <summary>
	/// A multi-state gallery with its playback, swipe, transition and zoom settings and its list of
	/// states.
	/// </summary>
	public class Multistato
	{
		/// <summary>
		/// Analytics
		/// </summary>
		/// <value>The name of the analytics.</value>
		public string AnalyticsName { get; set; }
		/// <summary>
		/// Atuoplay
		/// </summary>
		/// <value><c>true</c> if autoplay; otherwise, <c>false</c>.</value>
		public bool Autoplay { get;set; }
		/// <summary>
		/// Delay
		/// </summary>
		/// <value>The delay.</value>
		public int Delay { get; set;}
		/// <summary>
		/// Play Stop on Click
		/// </summary>
		/// <value><c>true</c> if play stop click; otherwise, <c>false</c>.</value>
		public bool PlayStopClick { get; set; }
		/// <summary>
		/// Swipe
		/// </summary>
		/// <value><c>true</c> if swipe; otherwise, <c>false</c>.</value>
		public bool Swipe { get;set; }
		/// <summary>
		/// Auto Rewind
		/// </summary>
		/// <value><c>true</c> if auto rewind; otherwise, <c>false</c>.</value>
		public bool AutoRewind { get; set; }
		/// <summary>
		/// Loop, se = 0 infinite, se > della differenza tra il numero loop e quelli effettivamente fatti si ferma
		/// </summary>
		/// <value>The loop.</value>
		public int Loop { get;set; }
		/// <summary>
		/// Zoom abilitato
		/// </summary>
		/// <value><c>true</c> if zoom abilitato; otherwise, <c>false</c>.</value>
		public bool ZoomEnabled { get; set; }
		/// <summary>
		/// Swipe continuo
		/// </summary>
		/// <value><c>true</c> if swipe.</value>
		public bool SwipeContinuo { get; set;}
		/// <summary>
		/// GAP swipe
		/// </summary>
		/// <value>The gap swipe.</value>
		public float GapSwipe { get; set; }
		/// <summary>
		/// Effetto grafico
		/// </summary>
		/// <value>The transition.</value>
		public string Transition { get; set; }
		/// <summary>
		/// Durata effetto grafico
		/// </summary>
		/// <value>The duration of the transition.</value>
		public int TransitionDuration { get; set; }
		/// <summary>
		/// Direzione
		/// </summary>
		/// <value>The direction.</value>
		public string TransitionDirection { get; set; }
		/// <summary>
		/// Colore sfondo zoom
		/// </summary>
		/// <value>The color of the zoom background.</value>
		public string ZoomBackgroundColor { get; set; }
		/// <summary>
		/// Alpha sfondo zoom
		/// </summary>
		/// <value>The zoom background alpha.</value>
		public float ZoomBackgroundAlpha { get; set; }
		/// <summary>
		/// Larghezza zoom
		/// </summary>
		/// <value>The width of the zoom.</value>
		public float ZoomWidth { get; set; }
		/// <summary>
		/// altezza zoom
		/// </summary>
		/// <value>The height of the zoom.</value>
		public float ZoomHeight { get; set; }
		/// <summary>
		/// Zoom massimo
		/// </summary>
		/// <value>The zoom max.</value>
		public float ZoomMax { get; set;}
		/// <summary>
		/// Tutti gli stati del multistato
		/// </summary>
		/// <value>The stati.</value>
		public List<Stato> Stati { get; set;}

		public Multistato(){
		}

		public Multistato (XElement node)
		{
			this.Autoplay = node.Attribute("autoplay").GetBoolValue ();
			this.Delay = node.Attribute("delay").GetIntValue ();
			this.PlayStopClick = node.Attribute("playstopclick").GetBoolValue ();
			this.Swipe = node.Attribute("swipe").GetBoolValue ();
			this.AutoRewind = node.Attribute("autorewind").GetBoolValue ();
			this.Loop = node.Attribute("loop").GetIntValue ();
			this.ZoomEnabled = node.Attribute("zoomSpec").GetBoolValue ();
			this.SwipeContinuo = node.Attribute("swipeContinuo").GetBoolValue ();
			this.GapSwipe = node.Attribute("gapSwipeContinuo").GetFloatValue ();
			this.Transition = node.Attribute("transition").GetStringValue ();
			// The attribute names tansitionDuration and zoomSpecHeigth are spelled as in the XML
			// and must stay so.
			this.TransitionDuration = node.Attribute("tansitionDuration").GetIntValue ();
			this.TransitionDirection = node.Attribute("direction").GetStringValue ();
			this.ZoomBackgroundColor = node.Attribute("zoomSpecColoreFondo").GetStringValue();
			this.ZoomBackgroundAlpha = node.Attribute("zoomSpecAlphaFondo").GetFloatValue();
			this.ZoomWidth = node.Attribute("zoomSpecWidth").GetFloatValue();
			this.ZoomHeight = node.Attribute("zoomSpecHeigth").GetFloatValue();
			this.ZoomMax = node.Attribute ("zoom").GetFloatValue ();
			// A missing or non-positive zoom becomes 1, so zoom is never zero or negative.
			if (this.ZoomMax <= 0)
				this.ZoomMax = 1f;

			Stati = new List<Stato> ();
			// States are read from all stato descendants in document order.
			var nodes = node.Descendants ("stato");
			foreach (XElement stNode in nodes) {
				Stato st = new Stato ();
				st.Path = stNode.Attribute ("link").GetStringValue();
				st.Name = stNode.Attribute ("name").GetStringValue();
				// Zoom paths are read only when zoom is on; otherwise ZoomPath stays null.
				if(ZoomEnabled == true)
					st.ZoomPath = stNode.Attribute ("linkZS").GetStringValue();
				Stati.Add (st);
			}

		}
	}
}
