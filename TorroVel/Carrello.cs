using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Android.Net;

namespace TorroVel
{
    public class Carrello
    {
        public DateTime Data { get; set; }

        public List<Prodotto> Prodotti { get; set; }

        public Carrello() 
        {
        }

        /// <summary>
        /// The date is read from the data attribute; Prodotti stays null.
        /// </summary>
        public Carrello(XElement node) 
        {
            Data = XMLUtils.GetDateTimeValue(node.Attribute("data"));
        }
    }
}
