using System;
using System.Xml.Linq;
using System.Collections.Specialized;
using System.Web;

namespace TorroVel
{
	/// <summary>
	/// Mappa.
	/// </summary>
	public class Mappa
	{
		/// <summary>
		/// Url
		/// </summary>
		/// <value>The URL.</value>
		public string Url { get; set; }
		/// <summary>
		/// Show user location
		/// </summary>
		/// <value><c>true</c> if show user location; otherwise, <c>false</c>.</value>
		public bool ShowUserLocation { get; set; }
		/// <summary>
		/// Placemark color
		/// </summary>
		/// <value>The color of the placemark.</value>
		public string PlacemarkColor { get; set;}
		/// <summary>
		/// Tragitto
		/// </summary>
		/// <value>The name of the direction.</value>
		public string Mezzo { get; set; }
		/// <summary>
		/// Navigazione
		/// </summary>
		/// <value><c>true</c> if navigazione; otherwise, <c>false</c>.</value>
		public bool Navigazione { get; set;}
		/// <summary>
		/// Raggio
		/// </summary>
		/// <value>The raggio.</value>
		public float Raggio { get; set; }
		/// <summary>
		/// Popup
		/// </summary>
		/// <value><c>true</c> if popup; otherwise, <c>false</c>.</value>
		public bool Popup { get; set; }

		public Mappa()
		{

		}
		/// <summary>
		/// Map settings; the URL is rewritten to the KML form of the map.
		/// </summary>
		public Mappa(XElement node)
		{
			this.ShowUserLocation = node.Attribute("userPos").GetBoolValue();
			this.Url = node.Attribute("url").GetStringValue();
			this.PlacemarkColor = node.Attribute("placemarkColor").GetStringValue();
			this.Mezzo = node.Attribute("mezzo").GetStringValue();
			this.Navigazione = node.Attribute("navigazione").GetBoolValue();
			this.Raggio = node.Attribute("raggio").GetFloatValue();
			this.Popup = node.Attribute("popUp").GetBoolValue();

			// An empty URL is left as it is; a non-empty one must be absolute or the Uri
			// constructor throws.
			if (Url != "")
			{
				Uri kmlUrl = new Uri(Url);
				NameValueCollection mappaQuery = HttpUtility.ParseQueryString(kmlUrl.Query);
				// A mid parameter takes priority and rebuilds the URL from that id alone.
				if (mappaQuery["mid"] != null)
				{
					Url = "https://www.google.com/maps/d/kml?mid=" + mappaQuery["mid"];
					return;
				}

				// Only the first matching rewrite applies; otherwise output=kml is added to the
				// query, or starts one.
				if(Url.Contains("/edit?")){
					Url = Url.Replace("edit?", "kml?");
					return;
				}
				if(Url.Contains("viewer?")){
					Url = Url.Replace("viewer?", "kml?");
					return;
				}
				Url = Url + (kmlUrl.Query == "" ? "?" : "&") + "output=kml";
			}

		}
	}
}
