/*
 * Downloads a zipped KML archive from a URL, unpacks it into a folder named by the MD5 of that URL
 * under the local path, and parses its placemarks and styles. Load starts an asynchronous
 * WebClient download. Its completion handler removes any earlier zip and folder, writes the new
 * bytes, calls Unzip and loads the first top-level .kml. It then builds one Placemark per
 * Placemark element, and each one resolves its own PlacemarkStyle from the document's Style
 * elements. Finally the handler invokes the Loaded callback. Placemarks stays null until a
 * download has been parsed, and BasePath names the same folder that Load extracts into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Net;
using System.Net.Http.Headers;
using System.ComponentModel;

namespace TorroVel
{
    public class KML
    {
        private XDocument xDoc;
        private string downUrl;
        private string localPath;

        private Action loaded;
        private List<Placemark> placemarks = null;

        /// <summary>
        /// Invoked on the download completion callback only after Placemarks has been replaced; it
        /// is not invoked when the download reports an error, when no .kml is found, or when
        /// parsing throws.
        /// </summary>
        public Action Loaded { get { return loaded; } set { loaded = value; } }

        public string BasePath
        {
            // Same folder the completion handler in Load computes, so for a given URL, files
            // extracted next to the KML are found under this path.
            get { return Path.Combine(localPath, Utils.md5(downUrl)); }
        }

		public List<Placemark> Placemarks { get { return placemarks; } }

		public KML (string url, string path)
		{
            downUrl = url;
            localPath = path;
        }


        /// <summary>
        /// Returns at once and does its work in the completion handler; if Utils.IsValidURI rejects
        /// the URL, nothing is downloaded and Loaded never fires.
        /// </summary>
        public void Load()
        {
            WebClient c = new WebClient();
            c.DownloadDataCompleted += (sender, e) =>
            {
                // A failed download is dropped here without logging, and the previous Placemarks
                // stay in place.
                if (e.Error != null) {
                    return;  
                }

                try
                {
                        string zipName = Path.Combine(localPath, Utils.md5(downUrl) + ".zip");
                        string folder = Path.Combine(localPath, Utils.md5(downUrl));

                        // Output of an earlier download of the same URL is removed first, so
                        // extracted files from two archives never mix in one folder.
                        if (File.Exists(zipName))
                            File.Delete(zipName);
                       
                        if (Directory.Exists(folder))
                        {
                            DirectoryInfo di = new DirectoryInfo(folder);
                            di.Delete(true);
                        }

                        Directory.CreateDirectory(folder);

                        var rawData = e.Result;
                        File.WriteAllBytes(Path.Combine(localPath, zipName), rawData);


                        Unzip(zipName, folder);
						

                        DirectoryInfo d = new DirectoryInfo(folder);
						// Only the top level is searched; this relies on Unzip lifting the KML's
						// own inner folder to the root of the output folder.
						FileInfo[] kmlFiles = d.GetFiles("*.kml", SearchOption.TopDirectoryOnly);

                        // Unzip writes nothing when the archive holds no .kml, so processing ends
                        // here and Placemarks keeps its previous value.
                        if (kmlFiles.Length == 0)
                            return;
                        
                        xDoc = XDocument.Load(kmlFiles[0].FullName);


                        var newPlacemarks = new List<Placemark>();
                        var plNodes = xDoc.Descendants().Where(x => x.Name.LocalName == "Placemark");
						var stNodes = xDoc.Descendants().Where(x => x.Name.LocalName == "Style");

						// IDs are 1-based and follow document order.
						var count = 1;
						foreach (var pl in plNodes)
						{
							newPlacemarks.Add(new Placemark(count, pl, stNodes));
							count++;
						}
						// The list is swapped in only after every placemark is built, so an
						// exception while parsing leaves the previous list untouched.
						placemarks = newPlacemarks;

                        if (loaded != null)
                            this.loaded();
                }
                catch (Exception ex)
                {
                    // Exceptions from unzipping, parsing or the Loaded callback itself are caught
                    // here and only printed.
                    Console.WriteLine(ex.Message);
                }

            };

			if (Utils.IsValidURI(downUrl))
            	c.DownloadDataAsync(new Uri(downUrl));
        }



        /// <summary>
        /// Extracts every file of the archive into outDir; returns without extracting when the
        /// archive holds no .kml, and throws when reading or extracting fails.
        /// </summary>
        private void Unzip(string zipFile, string outDir)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(zipFile);
                zf = new ZipFile(fs);

                string innerDir = "";

                // A doc.kml at the archive root is preferred; otherwise the loop keeps the last
                // .kml in archive order, and that entry's directory becomes innerDir, e.g.
                // "Export/map.kml" gives "Export".
                ZipEntry kmlEntry = zf.GetEntry("doc.kml");
                if (kmlEntry == null)
                {
                    foreach (ZipEntry zipEntry in zf)
                    {
                        if (Path.GetExtension(zipEntry.Name) == ".kml")
                        {
                            kmlEntry = zipEntry;
							innerDir = Path.GetDirectoryName(zipEntry.Name).Trim('/');
                        }
                    }
                }

                if (kmlEntry == null)
                    return;

                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                        continue;

                    if (zipEntry.Name.Contains("__MACOSX") || zipEntry.Name.Contains(".DS_Store"))
                        continue;

                    string entryFileName = zipEntry.Name;

					// Entry names are passed to ReplaceFirst with innerDir and an empty
					// replacement, then slashes are trimmed, so "Export/icons/a.png" is meant to
					// land as "icons/a.png" and the KML sits at the top of outDir.
					if (innerDir.Length>0) {

						entryFileName = entryFileName.ReplaceFirst(innerDir, "").Trim('/').Replace("//", "/");
					}

                    string fullZipToPath = Path.Combine(outDir, entryFileName);
                    // The trailing separator stops a sibling such as "outDir2" from passing the
                    // prefix test; entries that resolve outside outDir, e.g. "../x.png", are
                    // skipped.
                    string outDirFull = Path.GetFullPath(outDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!Path.GetFullPath(fullZipToPath).StartsWith(outDirFull, StringComparison.Ordinal))
                        continue;

                    var buffer = new byte[4096];
                    Stream zipStream = zf.GetInputStream(zipEntry);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                        Utils.WriteLog("estratto: " + zipEntry.Name,"");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                if (zf != null)
                {
                    // Setting IsStreamOwner makes Close also close the FileStream opened above.
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
        }
    }
	



	/// <summary>
	/// One KML Placemark with its name, description, geometry kind, coordinates and resolved style,
	/// all found among the element's descendants by local name, so the KML namespace does not need
	/// to be matched.
	/// </summary>
	public class Placemark
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public List<double[]> Coordinates { get; set; }
		public PlacemarkType Type { get; set; }
		public PlacemarkStyle Style { get; set; }

		public Placemark(int id, XElement node, IEnumerable<XElement> stNodes)
		{

			this.ID = id;
			var xNode = node.Descendants().Where(n => n.Name.LocalName == "name").FirstOrDefault();
			if (xNode != null)
				this.Name = xNode.Value;


			xNode = node.Descendants().Where(n => n.Name.LocalName == "description").FirstOrDefault();
			if (xNode != null)
				this.Description = xNode.Value;
				
			// The three checks run in order and later matches override earlier ones, so a
			// placemark containing both Point and Polygon descendants ends up as Polygon; with
			// none, Type keeps the enum default.
			xNode = node.Descendants().Where(n => n.Name.LocalName == "Point").FirstOrDefault();
			if (xNode != null) 
				this.Type = PlacemarkType.Point;

			xNode = node.Descendants().Where(n => n.Name.LocalName == "LineString").FirstOrDefault();
			if (xNode != null) 
				this.Type = PlacemarkType.Polyline;

			xNode = node.Descendants().Where(n => n.Name.LocalName == "Polygon").FirstOrDefault();
			if (xNode != null) 
				this.Type = PlacemarkType.Polygon;

			
		
			// Only the first coordinates element is read; when it is missing or empty the
			// constructor returns here, so Coordinates stays null and Style is never resolved.
			xNode = node.Descendants().Where(n => n.Name.LocalName == "coordinates").FirstOrDefault();
			if (xNode == null || xNode.Value=="")	return;

			// Points are separated by any whitespace: spaces, tabs or newlines.
			var coordsRaw = xNode.Value.Split(new char[] { ' ', '\t', '\r', '\n' },StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToArray();

			// A fixed "." decimal separator keeps parsing independent of the device culture.
			System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
			provider.NumberDecimalSeparator = ".";
			provider.NumberGroupSeparator = ",";
			Coordinates = new List<double[]>();
			foreach (var c in coordsRaw)
			{
				// KML tuples are lon,lat[,alt] but are stored as {lat, lon}, and altitude is
				// dropped: "12.49,41.89,0" becomes {41.89, 12.49}; tuples with fewer than two
				// parts are skipped.
				var coord = c.Split(',');
				if (coord.Length>=2) {
					var lat = Convert.ToDouble(coord[1], provider);
					var lon = Convert.ToDouble(coord[0], provider);
					this.Coordinates.Add(new double[] { lat, lon });
				}
			}


			xNode = node.Descendants().Where(n => n.Name.LocalName == "styleUrl").FirstOrDefault();
			if (xNode != null)
			{
				// "#route" becomes "route"; if no Style has that id, "route-normal" is tried next.
				// Only the Style elements passed in are searched.
				var styleID = xNode.Value.Replace("#","");
				var styleNode = stNodes.Where(n => (string)n.Attribute("id") == styleID).FirstOrDefault();
				if (styleNode==null) {
					styleNode = stNodes.Where(n => (string)n.Attribute("id") == styleID+"-normal").FirstOrDefault();
				}

				if (styleNode != null) {
					this.Style = new PlacemarkStyle(styleNode);
				}
			}
		}
	}


	public class PlacemarkStyle {

		public string ID { get; set; }
		public string IconScale { get; set; }
		public string IconPath { get; set; }
		public string LineColor { get; set; }
		public float LineWidth { get; set; }
		public string FillColor { get; set; }


		/// <summary>
		/// Scale, icon href and colors are kept as strings; only line width is parsed, with the
		/// same "." separator as coordinates.
		/// </summary>
		public PlacemarkStyle(XElement node) {

			System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
			provider.NumberDecimalSeparator = ".";
			provider.NumberGroupSeparator = ",";

			if (node.Attribute("id") != null)
				ID = node.Attribute("id").Value;

			//icon style
			var iconStyleNode = node.Descendants().Where(n => n.Name.LocalName == "IconStyle").FirstOrDefault();
			if (iconStyleNode != null)	{

				var n = iconStyleNode.Descendants().Where(m => m.Name.LocalName == "scale").FirstOrDefault();
				if (n != null) IconScale = n.Value;

				n = iconStyleNode.Descendants().Where(m => m.Name.LocalName == "Icon").FirstOrDefault();
				if (n != null) {
					n = n.Descendants().Where(m => m.Name.LocalName == "href").FirstOrDefault();
					if (n != null) IconPath = n.Value;
				}
			}

			//line style
			var lineStyleNode = node.Descendants().Where(n => n.Name.LocalName == "LineStyle").FirstOrDefault();
			if (lineStyleNode != null)	{

				var n = lineStyleNode.Descendants().Where(m => m.Name.LocalName == "color").FirstOrDefault();
				if (n != null) LineColor = GetStandardHexColor(n.Value);

				n = lineStyleNode.Descendants().Where(m => m.Name.LocalName == "width").FirstOrDefault();
				if (n != null) LineWidth = (float)Convert.ToDouble(n.Value,provider);
			}


			//fill style
			var fillStyleNode = node.Descendants().Where(n => n.Name.LocalName == "PolyStyle").FirstOrDefault();
			if (fillStyleNode != null)
			{

				var n = fillStyleNode.Descendants().Where(m => m.Name.LocalName == "fill").FirstOrDefault();
				// A fill color is taken only when fill is exactly "1"; without a fill element
				// FillColor stays null.
				if (n!=null && n.Value == "1") {
					n = fillStyleNode.Descendants().Where(m => m.Name.LocalName == "color").FirstOrDefault();
					if (n != null) FillColor = GetStandardHexColor(n.Value);
				}
					
			}
		}

		//KML colors are aabbggrr: the byte pairs are returned in reverse order (rrggbbaa)
		private string GetStandardHexColor(string color)
		{

			var alpha = "";
			var red = "";
			var blue = "";
			var green = "";

			// For example "0000ff" gives alpha FF, blue 00, green 00, red ff and returns
			// "ff0000FF"; "80ff8800" returns "0088ff80".
			if (color.Length == 6)
			{
				alpha = "FF";
				blue = color.Substring(0, 2);
				green = color.Substring(2, 2);
				red = color.Substring(4, 2);
			}
			else if (color.Length == 8)
			{
				alpha = color.Substring(0, 2);
				blue = color.Substring(2, 2);
				green = color.Substring(4, 2);
				red = color.Substring(6, 2);
			}

			// Any length other than 6 or 8 returns an empty string.
			return red + green + blue + alpha;
		}
	}
}
