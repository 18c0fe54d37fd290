using System;
using System.Xml.Linq;

namespace TorroVel
{
	/// <summary>
	/// Audio settings of an object, read from its XML attributes.
	/// </summary>
	public class Audio
	{
		public string AnalyticsName { get; set; }
		/// <summary>
		/// Url link
		/// </summary>
		/// <value>The link.</value>
		public string Link { get; set; }
		/// <summary>
		/// Url dello stream
		/// </summary>
		/// <value>The URL stream.</value>
		public string UrlStream { get; set; }
		/// <summary>
		/// Riproduzione automatica
		/// </summary>
		/// <value>The autoplay.</value>
		public bool Autoplay { get; set; }
		/// <summary>
		/// Play/Stop
		/// </summary>
		/// <value><c>true</c> if [play stop click]; otherwise, <c>false</c>.</value>
		public bool PlayStopClick { get; set; }
		/// <summary>
		/// Loop
		/// </summary>
		/// <value><c>true</c> if loop; otherwise, <c>false</c>.</value>
		public bool Loop { get; set; }
		/// <summary>
		/// frequenza di riproduzione
		/// </summary>
		/// <value>The delay.</value>
		public int Delay { get; set; }

		/// <summary>
		/// Init the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public Audio(XElement node) {

			this.Link = node.Attribute("link").GetStringValue();
			this.UrlStream = node.Attribute("urlStream").GetStringValue();
			this.Autoplay = node.Attribute("autoplay").GetBoolValue();
			this.PlayStopClick = node.Attribute("playstopclick").GetBoolValue();
			this.Loop = node.Attribute("loop").GetBoolValue();
			// Delay is how often playback repeats; AnalyticsName is not read from the node.
			this.Delay = node.Attribute("delay").GetIntValue();

		}

	}
}
