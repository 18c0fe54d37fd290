/*
 * Reads an image object's XML attributes, URL-decoding the normal and pressed image links but
 * keeping the stream URL as written; BackgroundColor is not set here and stays 0.
 */
using System;
using System.Xml.Linq;
using Android.Net;
using System.Web;
using Android.Graphics;

namespace TorroVel
{
    public class Image
    {
        public string Link { get; set; }

        public string UrlStream { get; set; }

        public int BackgroundColor { get; set; }

        public string LinkPressed { get; set; }

        public Image (XElement node) 
        {
            Link = HttpUtility.UrlDecode(XMLUtils.GetStringValue(node.Attribute("link")));
            UrlStream = XMLUtils.GetStringValue(node.Attribute("urlStream"));
            LinkPressed = HttpUtility.UrlDecode(XMLUtils.GetStringValue(node.Attribute("linkPressed")));
        }
    }
}
