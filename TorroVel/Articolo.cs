using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Web;
using System.Globalization;

namespace TorroVel
{
	/// <summary>
	/// One page of a document, filled from its entry in index.xml and then from its own XML file in
	/// a folder named after its path.
	/// </summary>
	public class Articolo
	{
		// MARK: - Variables
		#region Variables
		/// <summary>
		/// Indice
		/// </summary>
		public int Index { get; set; }
		/// <summary>
		/// Titolo articolo
		/// </summary>
		public string Titolo { get; set; }
		/// <summary>
		/// Percorso
		/// </summary>
		public string Path { get; set;}
		/// <summary>
		/// Percorso sfondo
		/// </summary>
		public string Sfondo { get; set;}
		/// <summary>
		/// Tipo di sfondo (IMG, PDF)
		/// </summary>
		public SfondoType TipoSfondo { get;set;}
		/// <summary>
		/// Base (se esistente)
		/// </summary>
		public string Base { get;set;}
		/// <summary>
		/// Coordinate X
		/// </summary>
		public float X { get; set; }
		/// <summary>
		/// Coordinate Y
		/// </summary>
		public float Y { get; set; }
		/// <summary>
		/// Larghezza
		/// </summary>
		public float Width { get; set; }
		/// <summary>
		/// Altezza
		/// </summary>
		public float Height { get; set; }
		/// <summary>
		/// Risorse
		/// </summary>
		public List<Oggetto> Oggetti { get;set;}
		/// <summary>
		/// Id documento
		/// </summary>
		public string IdDocumento { get; set; }
		#endregion

		// MARK: - Constructor
		#region Constructor
		public Articolo()
		{
		}
		/// <summary>
		/// Inizializes a new instance of the <see cref="Articolo"/> class
		/// </summary>
		/// <param name="artNode">Art node.</param>
		/// <param name="index">Index.</param>
		public Articolo(XElement artNode, int index, string docPath)
		{

			Index = index;
			Path = artNode.Element("path").Value;
			Titolo = artNode.Element("titolo").Value;

			// lettura xml articolo
			string artIndexPath = System.IO.Path.Combine(docPath, Path);
			// The page XML sits inside the page folder and shares its name, e.g. path "art3" gives
			// docPath/art3/art3.xml.
			artIndexPath = System.IO.Path.Combine(artIndexPath, Path + ".xml");
			// With no page XML the page keeps only index, path and title; size stays zero and
			// Oggetti stays null, so GetElements would throw on it.
			if (!File.Exists(artIndexPath))
				return;

			var doc = XDocument.Load(artIndexPath);
			artNode = doc.Element("mb_articolo");
			// The root must be mb_articolo and carry width, height, x and y; a missing one throws
			// and the whole page is skipped by the caller.
			Width = Utils.GetFloatValue(artNode.Attribute("width").Value);
			Height = Utils.GetFloatValue(artNode.Attribute("height").Value);
			X = Utils.GetFloatValue(artNode.Attribute("x").Value);
			Y = Utils.GetFloatValue(artNode.Attribute("y").Value);

			// sfondo
			// pdf
			if (File.Exists(System.IO.Path.Combine(docPath, Path, "sfondo.pdf")))
			{
				Sfondo = System.IO.Path.Combine(Path, "sfondo.pdf");
				TipoSfondo = SfondoType.PDF;
			}
			// immagine
			else if (artNode.Attribute("sfondo_200") != null)
			{
				// sfondo_200 is taken before the plain sfondo attribute when both exist.
				Sfondo = artNode.Attribute("sfondo_200").Value;
				TipoSfondo = SfondoType.IMG;
			}
			else if (artNode.Attribute("sfondo") != null)
			{
				Sfondo = artNode.Attribute("sfondo").Value;
				TipoSfondo = SfondoType.IMG;
			}
			else
				Sfondo = "";


			// base
			if (artNode.Attribute("base") != null)
			{
				Base = artNode.Attribute("base").Value;
			}
			else
			{
				// Base is never null after a full load; an empty string means no base.
				Base = "";
			}

			// oggetti
			this.LoadOggetti(artNode, index);
		}
		/// <summary>
		/// Load Oggetti
		/// </summary>
		void LoadOggetti(XElement artNode, int index)
		{
			// Only direct obj children are read here, unlike GetOggettiFromXml which reads all
			// descendants.
			var nodes = artNode.Elements("obj").Select (o => o);

			var oggetti = new List<Oggetto>();
			foreach (var node in nodes)
			{
				// An object that fails to parse is logged and dropped, so one bad tag does not
				// lose the whole page.
				try
				{
					Oggetto op = new Oggetto(node, index);
					oggetti.Add(op);

				}catch(Exception e){
					string msg = "Errore lettura tag oggetto: ";
					if(node.Attribute("name") != null)
						msg +=  " '" + node.Attribute("name").Value + "'";
					Utils.WriteLog(msg, e.Message);
				}
			}
			// Vario
			// Se c'è un multistato gli to tutti e li metto in testa mantenendo la sequenza
			var multistati = oggetti.Where(m => m.Elementi.ContainsKey("multistato")).ToList();
			// Each multistate is moved to just before the first stateNav that refers to it by
			// name, if that trigger comes earlier; other objects keep their order.
			foreach(Oggetto multi in multistati){

				var trigger = oggetti.Where(o => o.Elementi.ContainsKey("stateNav") && (o.Elementi["stateNav"] as StateNav).Reference == multi.Nome).FirstOrDefault();

				if (trigger != null)
				{
					// Indexes are taken again each pass because earlier moves shift positions.
					int indexMulti = oggetti.IndexOf(multi);
					int indexTrigger = oggetti.IndexOf(trigger);

					if (indexTrigger < indexMulti)
					{
						oggetti.Remove(multi);
						oggetti.Insert(indexTrigger, multi);
					}
				}


			}


			// Se è presente un oggetto slider lo porta davanti al suo controllo di navigazione
			var slides = oggetti.Where(m => m.Elementi.ContainsKey("slider")).ToList();
			// Same reordering for sliders and their slideNav controls; it runs after the
			// multistate pass, so it can move items that pass placed.
			foreach (Oggetto slide in slides)
			{

				var trigger = oggetti.Where(o => o.Elementi.ContainsKey("slideNav") && (o.Elementi["slideNav"] as SlideNav).Reference == slide.Nome).FirstOrDefault();

				if (trigger != null)
				{
					int indexSlide = oggetti.IndexOf(slide);
					int indexTrigger = oggetti.IndexOf(trigger);

					if (indexTrigger < indexSlide)
					{
						oggetti.Remove(slide);
						oggetti.Insert(indexTrigger, slide);
					}
				}


			}


			foreach (var obj in oggetti) {
				System.Console.WriteLine ("OBJ: " + obj.Nome);
			}
			artNode = null;
			this.Oggetti = oggetti;
		}
		/// <summary>
		/// Parses objects like LoadOggetti but without the reordering, and does not touch any
		/// instance.
		/// </summary>
		public static List<Oggetto> GetOggetti(XElement artNode, int index)
		{
			var nodes = artNode.Elements("obj").Select (o => o);

			var oggetti = new List<Oggetto>();
			foreach (var node in nodes)
			{
				try
				{
					Oggetto op = new Oggetto(node, index);
					oggetti.Add(op);
				}catch(Exception e){
					string msg = "Errore lettura tag oggetto: ";
					if(node.Attribute("name") != null)
						msg +=  " '" + node.Attribute("name").Value + "'";
					Utils.WriteLog(msg, e.Message);
				}
			}

			artNode = null;
			return oggetti;
		}
		/// <summary>
		/// Builds bare objects from every obj descendant with only name, type, geometry and the raw
		/// node; a missing attribute or bad number throws and stops the whole list.
		/// </summary>
		public static List<Oggetto> GetOggettiFromXml(XElement artNode) {

			var nodes = artNode.Descendants("obj").Select(o => o);
			Oggetto obj;

			List<Oggetto> oggetti = new List<Oggetto>();

			foreach (var node in nodes)
			{
				obj = new Oggetto();
				obj.Nome = node.Attribute("name").Value;
				obj.Tipo = node.Attribute ("type").Value;
				CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
				// The decimal separator is forced to "." so "12.5" parses the same under any
				// device culture.
				ci.NumberFormat.NumberDecimalSeparator = ".";
				obj.X = Single.Parse(node.Attribute("x").Value, NumberStyles.Any, ci);
				obj.Y = Single.Parse(node.Attribute("y").Value, NumberStyles.Any, ci);
				obj.Width = Single.Parse(node.Attribute("width").Value, NumberStyles.Any, ci);
				obj.Height = Single.Parse(node.Attribute("height").Value, NumberStyles.Any, ci);
				obj.Xml = node;
				oggetti.Add(obj);
			}

			return oggetti;

		}
		#endregion

		// MARK: - Public Methods
		#region Publich Methods
		/// <summary>
		/// Recupera i vari elementi presenti nell'articolo
		/// </summary>
		/// <returns>The elements.</returns>
		public List<Object> GetElements(){
			// Flattens all elements of all objects into one list, in object order.
			var el = new List<Object>();
			foreach(Oggetto ogg in this.Oggetti)
			{
				el.AddRange(ogg.Elementi.Values.ToArray());
			}
			return el;
		}
		#endregion
	}
}
