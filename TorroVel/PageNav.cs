/*
 * Turns a page-navigation tag into flags: the tag name decides which of Next, Prev, Back, First or
 * Last is true ("spage" sets none), and the target page and document are read from attributes.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
    public class PageNav
    {
        public string IdDocumento { get; set; }
		public int Page;
		public bool Next;
		public bool Prev;
		public bool Back;
		public bool First;
		public bool Last;
		public PageNav (XElement node)
		{
			Next = node.Name == "npage";
			Prev = node.Name == "ppage";
            Back = node.Name == "bpage";
            First = node.Name == "fpage";
            Last = node.Name == "lpage";

            Page = XMLUtils.GetIntValue(node.Attribute("pag"));
			IdDocumento = XMLUtils.GetStringValue (node.Attribute ("idDocumento"));
		}
	}
}
