/*
 * Reads a scroll command's action, reference, direction and step from its element, and treats an
 * empty action as "scroll".
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
    public class ScrollControl
    {
        public string Action { get; set; }
        public string Reference { get; set; }
        public string Direction { get; set; }
        public int Step {get; set;}

		public ScrollControl(XElement node)
        {
            Action = XMLUtils.GetStringValue(node.Attribute("action"));
            Reference = XMLUtils.GetStringValue(node.Attribute("ref"));
            Direction = XMLUtils.GetStringValue(node.Attribute("direction"));
            Step = XMLUtils.GetIntValue(node.Attribute("step"));
			if (Action == "") {
				Action = "scroll";
			}

        }
    }
}
