/*
 * Holds the settings of an embedded browser object. The parameterless constructor supplies
 * defaults: autostart, fullscreen and page fit on, type "web". The XML constructor reads each
 * setting from Italian-named attributes through XMLUtils and keeps the element's text as HTML.
 */
using System;
using System.Xml.Linq;
using System.Web;
using Android.Net;

namespace TorroVel
{
    public class Browser
    {
        public string UrlStream { get; set; }

        public bool Autostart { get; set; }

        public bool Fullscreen { get; set; }

        public bool ScrollDisable { get; set; }

        public bool HideBar { get; set; }

        public bool PageFit { get; set; }

        public string Tipo { get; set; }

        public string HTML { get; set; }

        public Browser()
        {
            UrlStream = "";
            Autostart = true;
            Fullscreen = true;
            ScrollDisable = false;
            HideBar = false;
            PageFit = true;
            Tipo = "web";
            HTML = "";
        }

        public Browser(XElement node) 
        {
            UrlStream = XMLUtils.GetStringValue(node.Attribute("urlStream"));
            Autostart = XMLUtils.GetBoolValue(node.Attribute("autoStart"));
            Fullscreen = XMLUtils.GetBoolValue(node.Attribute("apriFullScreen"));
            ScrollDisable = XMLUtils.GetBoolValue(node.Attribute("disabilitaScroll"));
            HideBar = XMLUtils.GetBoolValue(node.Attribute("nascondiBarre"));
            PageFit = XMLUtils.GetBoolValue(node.Attribute("adatta"));
            Tipo = XMLUtils.GetStringValue(node.Attribute("tipo"));

            // A pdf type always forces page fit, whatever the adatta attribute says.
            if (Tipo == "pdf")
            {
                PageFit = true;
            }

            // node.Value joins all text under the element, including text inside nested elements.
            HTML = node.Value;
            
        }
    }
}
