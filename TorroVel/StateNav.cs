/*
 * Reads a navigation state entry's reference, state number and onMouse text from XML attributes.
 */
using System.Xml.Linq;
using TorroVel;

namespace TorroVel
{
	public class StateNav
	{
		public string State { get; set;}
		public bool Next { get; set;} = false;
		public bool Prev { get; set;} = false;
		public string Reference { get; set;}
		public string OnMouse { get; set;}

		public StateNav (XElement node)
		{
			Reference = XMLUtils.GetStringValue(node.Attribute(XName.Get("ref")));
			// The element name sets the direction: nstate gives Next, pstate gives Prev, and any
			// other name leaves both false.
			Next = node.Name == XName.Get("nstate");
			Prev = node.Name == XName.Get("pstate");
			State = XMLUtils.GetStringValue (node.Attribute (XName.Get ("numStato")));
			OnMouse = XMLUtils.GetStringValue (node.Attribute (XName.Get ("onMouse")));
		}

	}
}
