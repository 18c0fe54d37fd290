/*
 * Moves publication packages and PDF documents into the configured document folder, then lists,
 * counts and deletes them there. Importing reads .mb archives and .pdf files from the shared
 * folder, or on first run from a local "pub" folder. UnzipDocument extracts each archive into an
 * "<id>.mbp" folder named after the idPubblicazione attribute of its index.xml, and CopyAll copies
 * folders that are already unpacked. The DocImported preference gates the one-time first-run steps
 * and is set and saved after them. Static callbacks let the host observe copied files and supply
 * platform-specific count and copy actions, and extraction and deletion refresh MbeaconManager
 * when the Ibeacon setting is on.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Security.Cryptography;

using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using MobileFramework;

namespace TorroVel
{
    /// <summary>
    /// Holds no state apart from the static callback fields; every member except CopyAppFolders is
    /// static, so only that one needs an instance.
    /// </summary>
    public class FileSystemManager
    {
        /// <summary>
        /// Counts top-level subfolders plus top-level .mb or .pdf files in DocPath, and returns 0
        /// when that folder does not exist. Folders count whatever their extension, so an extracted
        /// .mbp package counts as one element. Extensions are compared case-sensitively, so a file
        /// named X.PDF is not counted.
        /// </summary>
        public static int ElemetsInBaseDir
        {
            get
            {
                if (!Directory.Exists(DataManager.Get<ISettingsManager>().Settings.DocPath))
                    return 0;

                DirectoryInfo di = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);

                var directories = di.GetDirectories("*", SearchOption.TopDirectoryOnly);
                var files = di.GetFiles("*", SearchOption.TopDirectoryOnly).Where(f => f.Extension == ".mb" || f.Extension == ".pdf").ToArray();

                return directories.Count() + files.Count();
            }
        }

        /// <summary>
        /// Lists the immediate subfolders of DocPath/baseDir, leaving out package folders that end
        /// in .mbp or .app, and returns an empty list if the folder is missing. An empty baseDir
        /// lists DocPath itself.
        /// </summary>
        public static List<DirectoryInfo> GetFolders(string baseDir, bool subDirectory = false)
        {
            string dir = Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, baseDir);

            if (!Directory.Exists(dir))
                return new List<DirectoryInfo>();

            DirectoryInfo di = new DirectoryInfo(dir);
            var directories = di.GetDirectories("*", SearchOption.TopDirectoryOnly);

            return directories.Where(d => d.Extension != ".mbp" && d.Extension != ".app").ToList();
        }

        /// <summary>
        /// Counts the .mb and .pdf files waiting in SharedPath. Until the first import is recorded,
        /// it also adds whatever AndroidCountFunc returns, when set, called with an empty string.
        /// Unlike ElemetsInBaseDir it does not check that the folder exists, so a missing
        /// SharedPath makes GetFiles throw.
        /// </summary>
        public static int DocumentsToImport
        {
            get
            {
                int count = 0;

                DirectoryInfo di = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.SharedPath);

                var files = di.GetFiles("*", SearchOption.TopDirectoryOnly).Where(f => f.Extension == ".mb" || f.Extension == ".pdf").ToArray();
                count = files.Length;

                if (!DataManager.Get<IPreferencesManager>().Preferences.DocImported)
                {
                    if (AndroidCountFunc != null)
                        count += AndroidCountFunc("");
                }

                return count;
            }
        }

        /// <summary>
        /// On first run the host copy action runs before SharedPath is listed, so anything it adds
        /// there is picked up in the same pass. The flag is saved before the file loop, so an
        /// exception in the loop does not make that step run again.
        /// </summary>
        public static void ImportDocuments(bool integrated = false)
        {
            CreateDocFolder();

            string sharedPath = DataManager.Get<ISettingsManager>().Settings.SharedPath;

            if (!DataManager.Get<IPreferencesManager>().Preferences.DocImported)
            {
                if (AndroidCopyFunc != null)
                    AndroidCopyFunc();

                DataManager.Get<IPreferencesManager>().Preferences.DocImported = true;
                DataManager.Get<IPreferencesManager>().Save();
            }

            DirectoryInfo di = new DirectoryInfo(sharedPath);
            // Every top-level file is visited; a file that is neither .mb nor .pdf skips both
            // branches but is still deleted below.
            var files = di.GetFiles("*", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                if (file.Extension == ".mb")
                {
                    if (!UnzipDocument(file.FullName, DataManager.Get<ISettingsManager>().Settings.DocPath))
                        continue;
                }

                else if (file.Extension == ".pdf")
                {
                    // Overwrites a same-named PDF already in DocPath; the callback gets the
                    // destination path, not the shared one.
                    file.CopyTo(DataManager.Get<ISettingsManager>().Settings.DocPath + "/" + file.Name, true);

                    if (OnCopyPDF != null)
                        OnCopyPDF(DataManager.Get<ISettingsManager>().Settings.DocPath + "/" + file.Name);
                }

                // The shared file is removed after import, unless its extraction threw.
                file.Delete();
            }
        }

        /// <summary>
        /// Runs only while DocImported is false. It empties DocPath, then installs at most one
        /// document file and at most one package folder from pub, and finally records the import as
        /// done.
        /// </summary>
        public static void ImportDocumentSingle()
        {
            CreateDocFolder();

            string sharedPath = DataManager.Get<ISettingsManager>().Settings.SharedPath;

            if (!DataManager.Get<IPreferencesManager>().Preferences.DocImported)
            {
                DirectoryInfo docDi = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);

                // Every file and folder in DocPath is removed, so any earlier documents are lost.
                foreach (FileInfo fi in docDi.GetFiles())
                    fi.Delete();

                foreach (DirectoryInfo di in docDi.GetDirectories())
                    di.Delete(true);


                // This relative path resolves against the process working directory; if pub is
                // absent, only the wipe and the flag update happen.
                DirectoryInfo rep = new DirectoryInfo("pub");
                if (rep.Exists)
                {
                    // cerca il pdf o mb
                    FileInfo[] files = rep.GetFiles("*", SearchOption.TopDirectoryOnly);
                    foreach (var file in files)
                    {
                        if (file.Extension == ".mb" || file.Extension == ".pdf")
                        {
                            // A candidate whose name already exists in SharedPath is skipped and
                            // the loop moves on. The first one not found there is installed and
                            // ends the loop, and CopyTo needs no overwrite because DocPath was
                            // just emptied.
                            if (!File.Exists(Path.Combine(sharedPath, file.Name)))
                            {
                                if (file.Extension == ".mb")
                                    UnzipDocument(file.FullName, DataManager.Get<ISettingsManager>().Settings.DocPath);

                                else
                                    file.CopyTo(Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, file.Name));

                                break;
                            }
                        }
                    }

                    // Cerca le cartelle mbp o app
                    var directories = rep.GetDirectories("*", SearchOption.TopDirectoryOnly);
                    foreach (var directory in directories)
                    {
                        // Only the first .app or .mbp folder is installed, under the id from its
                        // own index.xml rather than its folder name.
                        if (directory.Extension == ".app" || directory.Extension == ".mbp")
                        {
                            CopyEmbedPubFolder(directory);
                            break;
                        }
                    }
                }

                DataManager.Get<IPreferencesManager>().Preferences.DocImported = true;
                DataManager.Get<IPreferencesManager>().Save();
            }
        }

        /// <summary>
        /// Both import methods call this first, so extraction and copying always have an existing
        /// target.
        /// </summary>
        public static void CreateDocFolder()
        {
            if (!Directory.Exists(DataManager.Get<ISettingsManager>().Settings.DocPath))
                Directory.CreateDirectory(DataManager.Get<ISettingsManager>().Settings.DocPath);
        }

        /// <summary>
        /// Returns false when reading or extracting the archive threw, so the caller keeps it.
        /// </summary>
        public static bool UnzipDocument(string zipFile, string outDir)
        {
            // Declared outside the try so finally can close it on every path. Any exception inside
            // the try, even from the beacon refresh after files are written, returns false and
            // leaves the files extracted so far in place.
            ZipFile zf = null;

            try
            {
                // The archive wraps an opened file stream; finally sets IsStreamOwner before
                // Close, so closing zf also closes that file.
                zf = new ZipFile(File.OpenRead(zipFile));

                int pubCount = 0;
                string rootFolder = "";

                // index.xml is looked for at the archive root first, then directly inside each
                // directory entry. For example, entry "docs/" is checked for "docs/index.xml", and
                // the first match sets rootFolder to "docs".
                ZipEntry index = zf.GetEntry("index.xml");

                if (index == null)
                {
                    foreach (ZipEntry entry in zf)
                    {
                        if (entry.IsDirectory)
                        {
                            index = zf.GetEntry(entry.Name + "index.xml");
                            if (index != null)
                            {
                                rootFolder = entry.Name.Trim('/');
                                break;
                            }
                        }
                    }
                }

                // An archive without any index.xml counts as handled: it returns true with nothing
                // extracted, so the import loop still deletes the shared file.
                if (index == null)
                    return true;

                XDocument doc = XDocument.Load(zf.GetInputStream(index));
                // The root element is either mb_pubblicazione or mb_documento; if neither exists,
                // node stays null, the attribute read throws, and the catch returns false.
                XElement node = doc.Element("mb_pubblicazione");

                if (node == null)
                    node = doc.Element("mb_documento");

                string id = XMLUtils.GetStringValue(node.Attribute("idPubblicazione"));

                // All entries go under outDir/<id>.mbp. If the id leads outside outDir, such as
                // "../x" resolving to a sibling folder, nothing is extracted and true is returned.
                string pubDir = Path.Combine(outDir, id + ".mbp");
                if (!IsInsideFolder(outDir, pubDir))
                    return true;

                foreach (ZipEntry entry in zf)
                {
                    // Directory entries are skipped because the folders are created from the file
                    // paths below; any entry with __MACOSX in its name is dropped.
                    if (entry.IsFile && !entry.Name.Contains("__MACOSX"))
                    {
                        string entryFileName = entry.Name;

                        // Applies only when index.xml was found inside a directory entry rather
                        // than at the archive root.
                        if (rootFolder.Length > 0)
                            entryFileName = entryFileName.ReplaceFirst(rootFolder, "").Trim('/').Replace("//", "/");

                        string fullZipToPath = Path.Combine(outDir, id + ".mbp", entryFileName);

                        // An entry whose resolved path leaves the package folder, for example
                        // through "../", is skipped on its own instead of failing the whole
                        // archive.
                        if (!IsInsideFolder(pubDir, fullZipToPath))
                            continue;

                        byte[] buffer = new byte[8192];

                        Stream zipStream;

                        zipStream = zf.GetInputStream(entry);

                        // Creates the intermediate folders for nested entries; folders that
                        // already exist are left as they are.
                        string directoryName = Path.GetDirectoryName(fullZipToPath);
                        if (directoryName.Length > 0)
                            Directory.CreateDirectory(directoryName);

                        // File.Create truncates an existing file, so re-importing a package
                        // overwrites its files, while files not present in the new archive remain.
                        using (FileStream streamWriter = File.Create(fullZipToPath))
                        {
                            StreamUtils.Copy(zipStream, streamWriter, buffer);
                            Utils.WriteLog($"estratto: {entry.Name}", "");

                            if (OnCopyFile != null)
                                OnCopyFile(fullZipToPath);
                        }

                        pubCount += 1;
                    }
                }

                Utils.WriteLog("Integro le note", "");
                // note.xml is checked at the package root only after extraction, so a copy shipped
                // in the archive is passed on with the id.
                string noteFile = Path.Combine(outDir, id + ".mbp", "note.xml");
                if (File.Exists(noteFile))
                {
                    NoteManager.MergeDefaultNotes(noteFile, id);
                    Utils.WriteLog("Note integrate", "");
                }
                else
                    Utils.WriteLog("Note non presenti", "");

                // Ibeacon
                if (DataManager.Get<ISettingsManager>().Settings.Ibeacon)
                {
                    MbeaconManager.SaveDevice();
                    MbeaconManager.LoadDevices();
                }           
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); return false; }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that path starts with baseDir plus one
        /// separator. For example, root /docs/ accepts /docs/a.mbp/x but rejects /docs2/x and /docs
        /// itself. Empty arguments resolve to the working directory, and the comparison is ordinal,
        /// so it is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Optional hooks, null unless set: OnCopyFile gets the destination of each file written by
        /// UnzipDocument or CopyAll, and OnCopyPDF gets each imported PDF.
        /// </summary>
        public static Action<string> OnCopyFile;
        public static Action<string> OnCopyPDF;

        public void CopyAppFolders()
        {
            DirectoryInfo rep = new DirectoryInfo("pub");
            var directories = rep.GetDirectories("*.app", SearchOption.TopDirectoryOnly);
            string sharedPath = DataManager.Get<ISettingsManager>().Settings.SharedPath;

            foreach (var directory in directories) 
            {
                if (!Directory.Exists(Path.Combine(sharedPath, directory.Name)))
                    CopyAll(directory, new DirectoryInfo(Path.Combine(sharedPath, directory.Name)));
            }
        }




        /// <summary>
        /// Takes the id from index.xml the same way UnzipDocument does, and returns silently when
        /// the file is missing or the id is empty. An existing package with that id is deleted
        /// first, which also refreshes beacons when enabled, then the folder is copied in whole.
        /// </summary>
        private static void CopyEmbedPubFolder(DirectoryInfo dir)
        {
            if (!File.Exists(Path.Combine(dir.FullName, "index.xml")))
                return;

            XDocument doc = XDocument.Load(Path.Combine(dir.FullName, "index.xml"));
            XElement node = doc.Element("mb_pubblicazione");

            if (node == null)
                node = doc.Element("mb_documento");

            string id = XMLUtils.GetStringValue(node.Attribute("idPubblicazione"));

            if (id == "")
                return;

            string destPath = Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, id + ".mbp");

            if (Directory.Exists(destPath))
                Delete(destPath);

            CopyAll(dir, new DirectoryInfo(destPath));
        }

        /// <summary>
        /// Recursive copy that overwrites same-named files and reports each one through OnCopyFile.
        /// CreateSubdirectory returns a folder that already exists instead of failing.
        /// </summary>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
                Directory.CreateDirectory(target.FullName);

            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);

                if (OnCopyFile != null)
                    OnCopyFile(Path.Combine(target.ToString(), fi.Name));
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Deletes a folder recursively, or else a file, then rebuilds and reloads the beacon list
        /// when beacons are enabled. Any failure, including one from that refresh, is logged and
        /// returns false. A missing file is not an error, because FileInfo.Delete does nothing when
        /// the file is absent.
        /// </summary>
        public static bool Delete(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    DirectoryInfo dir = new DirectoryInfo(path);
                    dir.Delete(true);

                }
                else
                {
                    FileInfo file = new FileInfo(path);
                    file.Delete();
                }

                // Ibeacon
                if (DataManager.Get<ISettingsManager>().Settings.Ibeacon)
                {
                    MbeaconManager.SaveDevice();
                    MbeaconManager.LoadDevices();
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog($"Errore elimina {path}", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Deletes like Delete(string) on pub.Path. With beacons enabled, it only removes the
        /// entries whose docPath equals pub.LocalPath and does not reload, so Devices keeps the
        /// removed entry until the next LoadDevices.
        /// </summary>
        public static bool Delete(Pubblicazione pub)
        {
            try
            {
                if (Directory.Exists(pub.Path))
                {
                    DirectoryInfo dir = new DirectoryInfo(pub.Path);
                    dir.Delete(true);

                }
                else
                {
                    FileInfo file = new FileInfo(pub.Path);
                    file.Delete();
                }

                // Ibeacon
                if (DataManager.Get<ISettingsManager>().Settings.Ibeacon)
                    MbeaconManager.DeleteDevice(pub.LocalPath);

                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog($"Errore elimina {pub.LocalPath}", ex.Message);
                return false;
            }
        }

         /// <summary>
         /// Collects .mbp folders at any depth under dir. A package folder is returned without
         /// looking inside it, and any other folder is searched further, so dir/a/b.mbp and
         /// dir/c.mbp are both found. The result is an empty array, not null, when none exist.
         /// </summary>
         public static DirectoryInfo[] GetDirectories(string dir)
        {
            List<DirectoryInfo> packages = new List<DirectoryInfo>();
            DirectoryInfo di = new DirectoryInfo(dir);

            var directories = di.GetDirectories();
            foreach (var directory in directories)
            {
                if (directory.Extension == ".mbp")
                    packages.Add(directory);

                else
                {
                    var p = GetDirectories(directory.FullName);
                    if (p.Count() > 0)
                        packages.AddRange(p.ToList());
                }
            }

            if (packages.Count > 0)
                return packages.ToArray();

            return new DirectoryInfo[0];
        }
        /// <summary>
        /// Collects .pdf files at any depth, top-level ones before those in subfolders, and skips
        /// the inside of .mbp folders so PDFs within a package are not returned.
        /// </summary>
        public static FileInfo[] GetPdfFiles(string dir)
        {
            List<FileInfo> packages = new List<FileInfo>();
            DirectoryInfo di = new DirectoryInfo(dir);

            var directories = di.GetDirectories();
            packages.AddRange(di.GetFiles("*.pdf", SearchOption.TopDirectoryOnly));

            foreach (var directory in directories)
            {
                if (directory.Extension == ".mbp")
                    continue;

                packages.AddRange(GetPdfFiles(directory.FullName));
            }

            if (packages.Count > 0)
                return packages.ToArray();

            return new FileInfo[0];
        }


        #region Android

        /// <summary>
        /// Host-supplied actions: AndroidCopyFunc runs in ImportDocuments, and AndroidCountFunc
        /// adds to DocumentsToImport, both only while DocImported is false.
        /// </summary>
        public static Action AndroidCopyFunc;
        public static Func<string, int> AndroidCountFunc;

        #endregion
    }
}
