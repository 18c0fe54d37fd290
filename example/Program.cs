// Does the host's part for the library: hands in the settings, sets the folders, then imports,
// lists, opens and searches publications, and prints the publishing server's catalogue.
// Usage: Example <data folder> [word]
using System;
using System.IO;
using System.Linq;
using TorroVel;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Example <data folder> [word]");
    return 2;
}
string data = Path.GetFullPath(args[0]);

// The Personal folder must exist before the library is used.
string personal = Path.Combine(data, "personal");
Directory.CreateDirectory(personal);
Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", personal);

string settingsXml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Settings.xml"));
DataManager.Get<ISettingsManager>().AndroidGetSettings = s => settingsXml;
Settings settings = DataManager.Get<ISettingsManager>().Settings;
settings.DocPath = Path.Combine(data, "docs");
settings.SharedPath = Path.Combine(data, "shared");
settings.NotePath = Path.Combine(data, "notes");
Directory.CreateDirectory(settings.SharedPath);
Directory.CreateDirectory(settings.NotePath);

FileSystemManager.ImportDocuments();
var library = PubblicazioniManager.GetPubblicazioni("", 0, true);
Console.WriteLine("Library: " + library.Count + " publication(s)");
foreach (var p in library)
{
    Console.WriteLine("  " + p.Titolo + (p.IsPDF ? " (PDF)" : ""));
}

// A PDF's pages are the host's PDF renderer's, so the first publication that is not a PDF is opened.
var pub = library.FirstOrDefault(p => !p.IsPDF);
if (pub != null)
{
    pub.LoadDocuments();
    Console.WriteLine("Opened " + pub.Titolo + ": " + pub.PagesCount + " page(s)");
    foreach (var doc in pub.Documenti)
    {
        Console.WriteLine("  Document " + doc.ID + " " + doc.Titolo);
        foreach (var page in doc.Articoli ?? new System.Collections.Generic.List<Articolo>())
        {
            Console.WriteLine("    Page " + page.Index + " " + page.Titolo + ": " + (page.Oggetti?.Count ?? 0) + " object(s)");
        }
    }
    if (args.Length > 1)
    {
        var hits = pub.CercaArticoli(args[1]);
        Console.WriteLine("Search \"" + args[1] + "\": " + hits.Count + " page(s)");
        foreach (var hit in hits)
        {
            Console.WriteLine("  page " + hit.Value[1] + " " + hit.Key.Titolo + ": " + hit.Value[0] + " hit(s)");
        }
    }
}

var response = DownloadManager.GetDownloads().Result;
if (!response.Success)
{
    Console.WriteLine("The publishing server at " + settings.DownloadUrl + " is not running (" + response.Error + ")");
    return 0;
}
Console.WriteLine("Server catalogue:");
foreach (var down in response.GetDownloads())
{
    Console.WriteLine("  " + down.Titolo + " [" + down.Tipo + "]: " + down.Stato);
}
return 0;
