/*
 * Holds the settings of an audio object read from the attributes of its XML element: link and
 * stream URL strings, autoplay, play/stop-on-click and loop flags, and a delay. Each value is read
 * through the XMLUtils helpers, which receive the attribute object even when it is null.
 */
using System;
using System.Xml.Linq;
using Android.Net;
using Android.OS;

namespace TorroVel
{
    public class Audio
    {
        
        public string AnalyticsName { get; set; }

        public string Link { get; set; }

        public string UrlStream { get; set; }

        public bool Autoplay { get; set; }

        public bool PlayStopClick { get; set; }

        public bool Loop { get; set; }

        public int Delay { get; set; }

        public Audio(XElement node) 
        {
            Link = XMLUtils.GetStringValue(node.Attribute("link"));
            UrlStream = XMLUtils.GetStringValue(node.Attribute("urlStream"));

            Autoplay = XMLUtils.GetBoolValue(node.Attribute("autoplay"));
            PlayStopClick = XMLUtils.GetBoolValue(node.Attribute("playstopclick"));
            Loop = XMLUtils.GetBoolValue(node.Attribute("loop"));

            Delay = XMLUtils.GetIntValue(node.Attribute("delay"));
        }
    }
}
