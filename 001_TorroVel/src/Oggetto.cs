/*
 * Builds an in-memory page object from an XML object node. The constructor reads the name, type
 * and geometry attributes, then LoadElementi walks the node's direct children and turns each
 * recognised tag into a typed element stored in Elementi under a fixed key. Several tags share one
 * key, and some children are rewritten before they are built. Any child that fails to build is
 * logged and skipped without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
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
		
		/// <summary>
		/// Filled once by LoadElementi, keyed by tag name or by a shared key such as pageNav,
		/// stateNav, slideNav, control or browser; it stays null after the parameterless
		/// constructor.
		/// </summary>
		public Dictionary<string, Object> Elementi;

		public bool AlwaysOnFront { get; set; }

		public bool Smooth { get; set; }

		public XElement Xml { get; set; }

		public string AnalyticsName;

		public Oggetto ()
		{
		}

		/// <summary>
		/// pagina is only used to tag notaUtente children that lack their own page. The name, type,
		/// x, y, width and height attributes must exist, because Attribute returns null for a
		/// missing one and reading Value on it then throws out of the constructor.
		/// </summary>
		public Oggetto (XElement objNode, int pagina)
		{
			Nome = objNode.Attribute ("name").Value;
			Tipo = objNode.Attribute ("type").Value;
			X = Utils.GetFloatValue(objNode.Attribute ("x").Value);
			Y = Utils.GetFloatValue(objNode.Attribute ("y").Value);
			Width = Utils.GetFloatValue(objNode.Attribute ("width").Value);
			Height = Utils.GetFloatValue(objNode.Attribute ("height").Value);
			AnalyticsName = XMLUtils.GetStringValue (objNode.Attribute ("analyticsName"));
			// Must run after Nome is set, since several elements copy Nome as their analytics
			// name.
			LoadElementi (objNode, pagina);

		}

		private void LoadElementi (XElement objNode, int pagina)
		{
			var obj_nodes = from e in objNode.Elements ()
			                select e;
			Dictionary<string, Object> elementi = new Dictionary<string, Object>();
			// Pan settings are read from the parent object node and copied down onto the image
			// child, so Image receives them.
			string[] panAttr = {"panAbilitato", "panColoreFondo", "panZoomAbilitato", "panZoomDef", "panZoomMin", "panZoomMax"};

			foreach (var node in obj_nodes) {
				// Each child has its own try, so one bad child loses only itself.
				try {
					switch (node.Name.ToString ()) {
					case "image":
						for (int i = 0; i < panAttr.Length; i++) {
							String attrName = panAttr [i];
							if (objNode.Attribute (attrName) != null) {
								// This changes the child node in the source XML; if the image node
								// already has an attribute of the same name, XElement.Add throws
								// and the image is skipped through the catch.
								node.Add (new XAttribute (attrName, objNode.Attribute (attrName).Value));
							}
						}
						elementi.Add (node.Name.ToString (), new Image (node));
						break;
					case "multistato":
						Multistato ms = new Multistato (node);
						// Multistato, video and audio take the object's Nome as analytics name,
						// while the scroller below takes the object's analyticsName attribute
						// instead.
						ms.AnalyticsName = this.Nome;
						elementi.Add (node.Name.ToString (), ms);
						break;
					case "npage":
					case "ppage":
					case "spage":
					case "bpage":
					case "fpage":
					case "lpage":
						// All six page tags share one key, and Dictionary.Add throws on a repeated
						// key, so with npage and ppage under one object only the first is kept and
						// the second is logged.
						elementi.Add ("pageNav", new PageNav (node));
						break;
					case "nstate":
					case "pstate":
					case "sstate":
						elementi.Add ("stateNav", new StateNav (node));
						break;
					case "goToPub":
						elementi.Add ("goToPub", new PubNav (node));
						break;
					case "zoomSpecifico":
						elementi.Add ("zoomSpecifico", new ZoomSpecifico (node));
						break;				
					case "video":
						Video v = new Video (node);
						v.AnalyticsName = this.Nome;
						elementi.Add ("video", v);
						break;
					case "audio":
						Audio a = new Audio (node);
						a.AnalyticsName = this.Nome;
						elementi.Add ("audio", a);
						break;
					case "audioControl":
					case "videoControl":
						elementi.Add ("control", new Control (node));
						break;
					case "browser":
						elementi.Add ("browser", new Browser (node));
						break;
					case "hlink":
						elementi.Add ("hlink", new Collegamento (node));
						break;
					case "gif":
						// A gif becomes a synthetic browser node that uses its link attribute as
						// the stream URL, with fixed display flags; because it uses the browser
						// key, a gif and a browser child under one object cannot both be kept.
						var node_browser = new XElement ("browser");
						node_browser.Add (new XAttribute ("urlStream", XMLUtils.GetStringValue(node.Attribute("link"))));
						node_browser.Add (new XAttribute ("autoStart", "1"));
						node_browser.Add (new XAttribute ("apriFullScreen", "0"));
						node_browser.Add (new XAttribute ("disabilitaScroll", "1"));
						node_browser.Add (new XAttribute ("nascondiBarre", "1"));
						node_browser.Add (new XAttribute ("adatta", "0"));
						node_browser.Add (new XAttribute ("tipo", "gif"));
						elementi.Add("browser", new Browser (node_browser));
						break;
					case "scroller":
						Scroller sc = new Scroller(node);
						sc.AnalyticsName = this.AnalyticsName;
						elementi.Add ("scroller", sc);
						break;
					case "scrollCmd":
					case "panScroll":
						elementi.Add ("scrollCmd", new ScrollControl (node));
						break;
					case "notaUtente":
						if (node.Attribute ("pagina") == null) {
							// The page is only filled in when missing, so a page set in the XML
							// wins over the constructor's pagina.
							node.Add (new XAttribute ("pagina", pagina.ToString ()));
						}
						elementi.Add (node.Name.ToString (), new NotaUtente (node));
						break;
					case "appFunc":
						elementi.Add (node.Name.ToString (), new AppFunc (node));
						break;
                    case "mappa":
                        elementi.Add(node.Name.ToString(), new Mappa(node));
                        break;
                    case "animazione":
                        elementi.Add(node.Name.ToString(), new Animazione(node));
                        break;
					case "cartCmd":
						elementi.Add(node.Name.ToString(), new CartControl(node));
						break;
					case "socialSharing":
						elementi.Add(node.Name.ToString(), new SocialSharing(node));
						break;
					case "videoEmbed":
						elementi.Add(node.Name.ToString(), new VideoEmbed(node));
						break;
					case "slider":
						elementi.Add(node.Name.ToString(), new Slider(node));
						break;
					// remap delle slide su slide navigation
					case "nslide":
					case "pslide":
					case "sslide":
						elementi.Add ("slideNav", new SlideNav (node));
						break;
					}
				} catch (Exception e) {
					// Reached when an element constructor fails or a key repeats; tags not listed
					// in the switch never get here and are silently ignored.
					var msg = "Errore lettura tag elemento: ";
					if (objNode.Attribute ("name") != null) {
						msg += " '" + objNode.Attribute ("name").Value + "'";
					}					
					Utils.WriteLog (msg, e.Message);
				}
			}
			objNode = null;
			// Elementi is assigned only after the loop, so it is replaced as a whole with every
			// child that was built.
			Elementi = elementi;
		}

	}
}
