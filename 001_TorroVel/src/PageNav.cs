/*
 * Describes one page-navigation command from the tag's name: at most one of Next, Prev, Back,
 * First and Last is set, spage sets none, and pag and idDocumento give the target.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
	public class PageNav
	{
		public string IdDocumento {
			get;
			set;
		}

		public int Page;
		public bool Next;
		public bool Prev;
		public bool Back;
		public bool First;
		public bool Last;

		public PageNav(XElement node) {
			this.Next = node.Name == "npage";
			this.Prev = node.Name == "ppage";
			this.Back = node.Name == "bpage";
			this.First = node.Name == "fpage";
			this.Last = node.Name == "lpage";
			this.Page = XMLUtils.GetIntValue (node.Attribute ("pag"));
			this.IdDocumento = XMLUtils.GetStringValue (node.Attribute("idDocumento"));
		}
	}
}
