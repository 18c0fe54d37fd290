/*
 * Describes a link object read from XML: its target, type, page-fit flag and external flag.
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
    public class Collegamento
    {
        public string Link { get; set; }

        public bool Esterno { get; set; }

        public string Tipo { get; set; }

        public bool PageFit { get; set; }

        public Collegamento(XElement node) 
        {
            // Literal "&amp;" sequences left in the attribute value are turned back into "&".
            Link = XMLUtils.GetStringValue(node.Attribute("link")).Replace("&amp;", "&");
            Tipo = XMLUtils.GetStringValue(node.Attribute("tipo"));
            PageFit = XMLUtils.GetBoolValue(node.Attribute("adatta"));
            Esterno = XMLUtils.GetBoolValue(node.Attribute("esterno"));

            if (Tipo == "pdf")
            {
                PageFit = true;
            }

            try
            {
                // The placeholder is replaced with the stored download username, and the result is
                // kept only when it parses as an http or https URI. Otherwise, or if anything
                // throws, Link keeps its unreplaced value and the message goes to the console.
                var authUrl = Link.Replace("!-TorroVelCodiceUtente-!", DataManager.Get<IPreferencesManager>().Preferences.DownloadUsername);
                var uri = new Uri(authUrl);
                if (uri.Scheme == "http" || uri.Scheme == "https")
                    Link = authUrl;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }

        }
    }
}
