/*
 * Builds slider models from XML. A Slider reads its playback and transition attributes and creates
 * one StatoSlider per "stato" child, while SlideNav describes a link to the next or previous
 * slide. Each StatoSlider takes its background from an "image" or "sfondo" child and its content
 * objects from Articolo.GetOggetti. The Slider then switches off autoplay, play/stop on click and
 * fullscreen on each video it finds in those objects.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;

namespace TorroVel
{
    public class Slider
    {
        public string AnalyticsName { get; set; }
        public bool Autoplay { get; set; }
        public int Delay { get; set; }
        public bool PlayStopClick { get; set; }
        public bool Swipe { get; set; }
        public bool Loop { get; set; }
        public string Transition { get; set; }
        public int TransitionDuration { get; set; }
        public string TransitionDirection { get; set; }
        public List<StatoSlider> Stati { get; set; }

        public Slider()
        {

        }
        /// <summary>
        /// Missing attributes are left to XMLUtils; the slider state list is filled from the
        /// slider's own "stato" children.
        /// </summary>
        public Slider(XElement node)
        {
            this.Autoplay = XMLUtils.GetBoolValue(node.Attribute("autoplay"));
            this.Delay = XMLUtils.GetIntValue(node.Attribute("delay"));
            this.PlayStopClick = XMLUtils.GetBoolValue(node.Attribute("playstopclick"));
            this.Swipe = XMLUtils.GetBoolValue(node.Attribute("swipe"));
            this.Loop = XMLUtils.GetBoolValue(node.Attribute("loop"));
            this.Transition = XMLUtils.GetStringValue(node.Attribute("transition"));
            this.TransitionDuration = XMLUtils.GetIntValue(node.Attribute("tansitionDuration"));
            this.TransitionDirection= XMLUtils.GetStringValue(node.Attribute("direction"));



            this.Stati = new List<StatoSlider>();
            // Only direct "stato" children are read, in document order; each one's video elements
            // are reconfigured before the state is added.
            foreach (var n in node.Elements("stato"))
            {
                var stato = new StatoSlider(n);
                var videos = (from obj in stato.Oggetti where obj.Elementi.ContainsKey("video") select obj.Elementi["video"]);
                foreach (var v in videos)
                {
                    Video vid = v as Video;
                    vid.Autoplay = false;
                    vid.PlayStopClick = false;
                    vid.Fullscreen = false;
                }
                this.Stati.Add(stato);
            }
            // Comparison ignores case, so "N" and "o" are kept as given, while anything else, e.g.
            // "e", becomes "O".
            if (this.TransitionDirection.ToLower() != "n" && this.TransitionDirection.ToLower() != "o")
            {
                this.TransitionDirection = "O";
            }
        }
    }

    public class StatoSlider
    {
        public string Name { get; set; }
        public string Sfondo { get; set; }
        public SfondoType TipoSfondo { get; set; }
        public string SfondoPreview { get; set; }
        public List<Oggetto> Oggetti { get; set; }
        public float[] SfondoSize { get; set; }
        public List<string> VideoViews { get; set; }



        public StatoSlider(XElement node)
        {
            this.Name = XMLUtils.GetStringValue(node.Attribute("name"));
            
            // An image child wins over sfondo; sfondo types are upper-cased, so "jpg" counts as
            // IMG, and types other than PDF, PNG or JPG leave TipoSfondo at its default.
            if (node.Element("image") != null)
            {
                this.Sfondo = XMLUtils.GetStringValue(node.Element("image").Attribute("link"));
                this.TipoSfondo = SfondoType.IMG;
            }
            else if (node.Element("sfondo") != null)
            {
                this.Sfondo = XMLUtils.GetStringValue(node.Element("sfondo").Attribute("link"));
                this.SfondoPreview = XMLUtils.GetStringValue(node.Element("sfondo").Attribute("preview"));
                var type = XMLUtils.GetStringValue(node.Element("sfondo").Attribute("type")).ToUpper();
                if (type == "PDF")
                {
                    this.TipoSfondo = SfondoType.PDF;
                }
                else if (type == "PNG" || type == "JPG")
                {
                    this.TipoSfondo = SfondoType.IMG;
                }
            }

            // Always two entries, width then height; they stay 0 when there is no sfondo child, so
            // an image background gives no size.
            this.SfondoSize = new float[2];

            if (node.Element("sfondo") != null)
            {
                this.SfondoSize[0] =XMLUtils.GetFloatValue(node.Element("sfondo").Attribute("width"));
                this.SfondoSize[1] = XMLUtils.GetFloatValue(node.Element("sfondo").Attribute("height"));
            }

            this.Oggetti = Articolo.GetOggetti(node, 1);
            this.VideoViews = new List<string>();

            // Replaces the empty list above with the names of objects that hold a video.
            this.VideoViews = (from obj in this.Oggetti where obj.Elementi.ContainsKey("video") select obj.Nome).ToList();
        }
    }

    public class SlideNav
    {
        public string State { get; set; }
        public bool Next { get; set; }
        public bool Prev { get; set; }
        public string Reference { get; set; }

        public SlideNav(XElement node)
        {

            this.Reference = XMLUtils.GetStringValue(node.Attribute("ref"));
            // Only nslide and pslide set a flag; any other element name leaves both Next and Prev
            // false.
            this.Next = node.Name == "nslide";
            this.Prev = node.Name =="pslide";
            this.State = XMLUtils.GetStringValue(node.Attribute("numSlide"));
        }
    }
    
}
