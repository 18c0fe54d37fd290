/*
 * Reads a map element's attributes into properties and rewrites its url so that it should return
 * KML, choosing the rewrite by what the url contains. The parameterless constructor leaves every
 * property at its default.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
	public class Mappa
	{
		public string Url { get; set; }
		public bool ShowUserLocation { get; set; }
		public string PlacemarkColor { get; set; }
		public string Mezzo { get; set; }
			public bool Navigazione { get; set; }
			public float Raggio { get; set; }
		public bool Popup { get; set; }

		public Mappa() { }

		public Mappa(XElement node)
		{
			ShowUserLocation = XMLUtils.GetBoolValue(node.Attribute("userPos"));
			Url = XMLUtils.GetStringValue(node.Attribute("url"));
			PlacemarkColor = XMLUtils.GetStringValue(node.Attribute("placemarkColor"));
			Mezzo = XMLUtils.GetStringValue(node.Attribute("mezzo"));
				Navigazione = XMLUtils.GetBoolValue(node.Attribute("navigazione"));
				Raggio = XMLUtils.GetFloatValue(node.Attribute("raggio"));
			Popup = XMLUtils.GetBoolValue(node.Attribute("popUp"));

			// An empty url skips the rewrite. Any other value must be an absolute URI, or the Uri
			// constructor throws.
			if (Url != "")
			{
				var uri = new Uri(Url);
                var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
				if (query["mid"] != null)
				{
					// A mid query value takes priority over the path and drops the other
					// parameters, so viewer?mid=X&ll=1 becomes kml?mid=X.
					Url = "https://www.google.com/maps/d/kml?mid=" + query["mid"];
				}
				else if (Url.Contains ("/edit?"))
				{
					Url = Url.Replace("edit?", "kml?");
				}
				else if (Url.Contains("viewer?"))
				{
					Url = Url.Replace("viewer?", "kml?");
				}
				else
				{
					// output=kml is added to the query, or starts one.
					Url += (uri.Query == "" ? "?" : "&") + "output=kml";
				}
			}
		}
	}
}
