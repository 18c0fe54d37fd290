/*
 * Checks two parts of map handling: how a mappa element's url is rewritten into a KML download
 * address, and how KML loads a zipped map over HTTP into a local folder and parses its placemarks
 * and styles. The load test serves the zip from a one-shot HttpListener on a free loopback port.
 * It then waits on the Loaded callback, because Load finishes in the background.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Builds a Mappa from a bare mappa element, so that only the url rewriting is exercised.
        /// </summary>
        private static string MapUrl(string url) => new Mappa(new XElement("mappa", new XAttribute("url", url))).Url;

        [Fact]
        public void MapUrlsTurnIntoTheirKmlForm()
        {
            // A viewer path becomes kml and keeps only the mid parameter, dropping ll. Edit paths
            // turn into kml the same way, other addresses get output=kml appended, and an empty
            // url stays empty.
            Assert.Equal("https://www.google.com/maps/d/kml?mid=ABC", MapUrl("https://www.google.com/maps/d/viewer?mid=ABC&ll=1"));
            Assert.Equal("https://maps.test/m/kml?id=1", MapUrl("https://maps.test/m/edit?id=1"));
            Assert.Equal("https://maps.test/m/kml?id=2", MapUrl("https://maps.test/m/viewer?id=2"));
            Assert.Equal("https://maps.test/m?id=3&output=kml", MapUrl("https://maps.test/m?id=3"));
            Assert.Equal("", MapUrl(""));
        }

        /// <summary>
        /// The second placemark refers to #s2, but only s2-normal exists, so the style lookup is
        /// tested. The polygon's coordinates are split by a newline, a tab and spaces, so tuple
        /// splitting is tested too.
        /// </summary>
        private const string Kml = @"<kml xmlns='http://www.opengis.net/kml/2.2'><Document>
  <Style id='s1'><IconStyle><scale>1.5</scale><Icon><href>icons/a.png</href></Icon></IconStyle></Style>
  <Style id='s2-normal'><LineStyle><color>7f00ff00</color><width>2.5</width></LineStyle><PolyStyle><fill>1</fill><color>0000ff</color></PolyStyle></Style>
  <Placemark><name>Punto</name><description>Qui</description><styleUrl>#s1</styleUrl><Point><coordinates>10.5,45.25,0</coordinates></Point></Placemark>
  <Placemark><name>Linea</name><styleUrl>#s2</styleUrl><LineString><coordinates>
    1,2,0
    3,4,0
  </coordinates></LineString></Placemark>
  <Placemark><name>Area</name><Polygon><outerBoundaryIs><LinearRing><coordinates>5,6
7,8	9,10 11,12</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark>
</Document></kml>";

        [Fact]
        public void KmlLoadDownloadsUnzipsAndReadsPlacemarksWithStyles()
        {
            string root = TestHost.NewFolders();
            string zip = Path.Combine(root, "map.zip");
            TestHost.MakeZip(zip, ("maps/", ""), ("maps/mappa.kml", Kml), ("maps/icons/a.png", "png"));

            string url = "http://127.0.0.1:" + TestHost.FreePort() + "/map.zip";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url.Replace("map.zip", ""));
            listener.Start();
            // Answers exactly one request and then stops listening for more.
            Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                byte[] data = File.ReadAllBytes(zip);
                await context.Response.OutputStream.WriteAsync(data);
                context.Response.Close();
            });

            var kml = new KML(url, root);
            using var loaded = new ManualResetEventSlim();
            kml.Loaded = loaded.Set;
            kml.Load();
            Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)));

            // Files are unpacked under a folder named by the md5 of the url. The zip's maps/
            // prefix is not kept, so icons/a.png sits straight under BasePath.
            Assert.Equal(Path.Combine(root, Utils.md5(url)), kml.BasePath);
            Assert.True(File.Exists(Path.Combine(kml.BasePath, "icons", "a.png")));
            Assert.Equal(new[] { "Punto", "Linea", "Area" }, kml.Placemarks.Select(p => p.Name));
            var point = kml.Placemarks[0];
            Assert.Equal((1, "Qui", PlacemarkType.Point), (point.ID, point.Description, point.Type));
            // KML text lists longitude first, but coordinates come back latitude first: 10.5,45.25
            // gives 45.25, 10.5.
            Assert.Equal(new[] { 45.25, 10.5 }, point.Coordinates.Single());
            Assert.Equal(("1.5", "icons/a.png"), (point.Style.IconScale, point.Style.IconPath));
            var line = kml.Placemarks[1];
            Assert.Equal(PlacemarkType.Polyline, line.Type);
            Assert.Equal(2, line.Coordinates.Count);
            // #s2 resolves to the s2-normal style. Colours come back reordered: 7f00ff00 becomes
            // 00ff007f, and the six-digit 0000ff becomes ff0000FF.
            Assert.Equal(("s2-normal", "00ff007f", 2.5f, "ff0000FF"), (line.Style.ID, line.Style.LineColor, line.Style.LineWidth, line.Style.FillColor));
            Assert.Equal(PlacemarkType.Polygon, kml.Placemarks[2].Type);
            // Each coordinate's first value is the second number of its tuple: 5,6 gives 6.
            Assert.Equal(new[] { 6.0, 8, 10, 12 }, kml.Placemarks[2].Coordinates.Select(c => c[0]));
            // A placemark without a styleUrl gets no style.
            Assert.Null(kml.Placemarks[2].Style);

            // A string that is not a URL must not raise Loaded; the 300 ms sleep gives any
            // background work time to call it.
            var invalid = new KML("not a url", root);
            bool called = false;
            invalid.Loaded = () => called = true;
            invalid.Load();
            Thread.Sleep(300);
            Assert.False(called);
        }
    }
}
