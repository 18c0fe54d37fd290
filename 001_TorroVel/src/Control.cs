/*
 * Reads a media control command from XML: ref names the target object, azione gives the action,
 * and an audioControl element maps to "audio" while any other element name maps to "video".
 */
using System;
using System.Xml.Linq;

namespace TorroVel
{
    public class Control
    {
        public string Reference { get; set; }

        public string Azione { get; set; }

        public string Tipo { get; set; }

        public Control(XElement node) 
        {
            Reference = XMLUtils.GetStringValue(node.Attribute("ref"));
            Azione = XMLUtils.GetStringValue(node.Attribute("azione"));

            if (node.Name == "audioControl")
            {
                Tipo = "audio";
            }
            else
            {
                Tipo = "video";
            }
        }
    }
}
