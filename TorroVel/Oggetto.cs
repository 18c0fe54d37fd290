/*
 * Builds one page object from its XML node. The constructor reads the required name, type,
 * position and size attributes. LoadElementi then turns each recognised child element into a typed
 * element object and stores it in Elementi under a category key. Several child names share one
 * key, so an object keeps at most one element per category. Nome and AnalyticsName are read before
 * LoadElementi runs, because some cases copy them into the objects they create. A failure while
 * parsing one child is logged with the object's name, and the remaining children are still
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorroVel
{
	public class Oggetto
	{
		public string Nome { get; set; }
		public string Tipo { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public bool AlwaysOnFront { get; set; }
		public bool Smooth { get; set; }
		/// <summary>
		/// Keyed by category, not by tag name: "npage" and "lpage" both land under "pageNav", and
		/// "gif" lands under "browser". It stays null after the parameterless constructor, or when
		/// a required attribute is missing, because it is assigned only at the end of LoadElementi.
		/// </summary>
		public Dictionary<string, object> Elementi;
		public string AnalyticsName;
		public XElement Xml { get; set; }

        public Oggetto()
        {
        }

        /// <summary>
        /// name, type, x, y, width and height are read through .Value with no null check, so a node
        /// missing any of them throws before Elementi is set. analyticsName is optional and goes
        /// through XMLUtils. pagina is used only to stamp user notes.
        /// </summary>
        public Oggetto(XElement objNode, int pagina)
		{
			Nome = objNode.Attribute("name").Value;
			Tipo = objNode.Attribute("type").Value;
			X = Utils.GetFloatValue (objNode.Attribute ("x").Value);
			Y = Utils.GetFloatValue (objNode.Attribute ("y").Value);
			Width = Utils.GetFloatValue(objNode.Attribute ("width").Value);
			Height = Utils.GetFloatValue(objNode.Attribute ("height").Value);
			AnalyticsName = XMLUtils.GetStringValue (objNode.Attribute ("analyticsName"));
			LoadElementi (objNode, pagina);
		}

		private void LoadElementi(XElement objNode, int pagina)
		{
			IEnumerable<XElement> nodeList = from e in objNode.Elements ()
				select e;

			var dict = new Dictionary<string, object>();
			string[] attr = { "panAbilitato", "panColoreFondo", "panZoomAbilitato", "panZoomDef", "panZoomMin", "panZoomMax" };
			foreach (XElement node in nodeList)
			{
				try
				{
					switch (node.Name.ToString())
					{
						case "image":
							// Copies the parent's pan and zoom attributes onto the image node,
							// which changes the source XML, so that Image can read them from its
							// own node. If the image node already has one of these attributes,
							// XElement.Add throws, the catch logs it, and the image is skipped.
							foreach (string s in attr)
							{
								if (objNode.Attribute(s) != null)
								{
									node.Add (new XAttribute (s, objNode.Attribute(s).Value));
								}
							}
							// A second child in the same category makes Dictionary.Add throw
							// ArgumentException; the catch logs it and the first entry stays.
							dict.Add(node.Name.ToString(), new Image(node));
							break;
						case "multistato":
							Multistato m = new Multistato (node);
							// Multistato, video and audio take the object's Nome as their
							// analytics name, while the scroller below takes the object's
							// AnalyticsName attribute.
							m.AnalyticsName = Nome;
							dict.Add(node.Name.ToString(), m);
							break;
						case "npage":
						case "ppage":
						case "spage":
						case "bpage":
						case "fpage":
						case "lpage":
							dict.Add("pageNav", new PageNav(node));
							break;
						case "nstate":
						case "pstate":
						case "sstate":
							dict.Add("stateNav", new StateNav (node));
							break;
						case "goToPub":
							dict.Add("goToPub", new PubNav(node));
							break;
						case "zoomSpecifico":
							dict.Add("zoomSpecifico", new ZoomSpecifico(node));
							break;
						case "video":
							Video video = new Video (node);
							video.AnalyticsName = Nome;
							dict.Add("video", video);
							break;
						case "audio":
							Audio audio = new Audio(node);
							audio.AnalyticsName = Nome;
							dict.Add("audio", audio);
							break;
						case "nslide":
						case "pslide":
						case "sslide":
							dict.Add("slideNav", new SlideNav(node));
							break;
						case "audioControl":
						case "videoControl":
							dict.Add("control", new Control(node));
							break;
						case "browser":
							dict.Add("browser", new Browser(node));
							break;
						case "hlink":
							dict.Add("hlink", new Collegamento(node));
							break;
						case "gif":
							// A gif is turned into a new browser element: its link becomes
							// urlStream and fixed display attributes are added. It shares the
							// "browser" key, so a gif and a browser child cannot both be kept.
							XElement n = new XElement("browser");
							n.Add(new XAttribute("urlStream", XMLUtils.GetStringValue(node.Attribute("link"))));
							n.Add(new XAttribute("autoStart", "1"));
							n.Add(new XAttribute("apriFullScreen", "0"));
							n.Add(new XAttribute("disabilitaScroll", "1"));
							n.Add(new XAttribute("nascondiBarre", "1"));
							n.Add(new XAttribute("adatta", "0"));
							n.Add(new XAttribute("tipo", "gif"));
							dict.Add("browser", new Browser(n));
							break;
						case "scroller":
							Scroller sc = new Scroller(node);
							sc.AnalyticsName = this.AnalyticsName;
							dict.Add("scroller", sc);
							break;
						case "scrollCmd":
						case "panScroll":
							dict.Add("scrollCmd", new ScrollControl(node));
							break;
						case "notaUtente":
							// Writes the current page number into the note node only when the node
							// does not already name a page.
							if (node.Attribute("pagina") == null)
							{
								node.Add (new XAttribute ("pagina", pagina.ToString ()));
							}
							dict.Add("notaUtente", new NotaUtente(node));
							break;
						case "appFunc":
							dict.Add("appFunc", new AppFunc(node));
							break;
						case "mappa":
							dict.Add("mappa", new Mappa (node));
							break;
						case "animazione":
							dict.Add("animazione", new Animazione (node));
							break;
						case "cartCmd":
							dict.Add("cartCmd", new CartControl (node));
							break;
						case "socialSharing":
							dict.Add("socialSharing", new SocialSharing (node));
							break;
						case "videoEmbed":
							dict.Add("videoEmbed", new VideoEmbed(node));
							break;
						case "slider":
							dict.Add("slider", new Slider(node));
							break;

					}
				}
				 catch (Exception ex) {
					string msg = "Errore lettura tag elemento: ";
					if (objNode.Attribute("name") != null) {
						msg = msg + " '" + objNode.Attribute("name").Value + "'";
					}
					Utils.WriteLog (msg, ex.Message);
				}
			}
			objNode = null;
			Elementi = dict;
		}
	
		}
}
