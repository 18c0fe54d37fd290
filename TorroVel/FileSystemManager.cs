/*
 * Manages the app's documents folder (DocPath) and its shared import folder (SharedPath). Imports
 * turn each .mb zip archive into a "<id>.mbp" folder under DocPath and copy PDFs beside them. A
 * one-time first-run step, guarded by the saved DocImported preference, either runs the host's
 * Android copy hook or seeds DocPath from a local "pub" folder. Other members count, list, delete
 * and recursively find publications and PDFs. The static callback fields are optional hooks set by
 * the host; each is null-checked before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;


namespace TorroVel
{
    public class FileSystemManager
    {
        /// <summary>
        /// Called with the destination path after each file written by UnzipDocument or CopyAll.
        /// </summary>
        public static Action<string> OnCopyFile;
        /// <summary>
        /// Called with the destination path after ImportDocuments copies a PDF into DocPath.
        /// </summary>
        public static Action<string> OnCopyPDF;
        /// <summary>
        /// Run by ImportDocuments at most once, before DocImported is set and saved.
        /// </summary>
        public static Action AndroidCopyFunc;
        /// <summary>
        /// Called with an empty string by DocumentsToImport while DocImported is false; its result
        /// is added to the shared-folder count.
        /// </summary>
        public static Func<string, int> AndroidCountFunc;


        /// <summary>
        /// Counts top-level subfolders plus .mb and .pdf files directly in DocPath, or 0 if DocPath
        /// is missing. With folders A and B and files x.pdf, y.mb and z.txt, the result is 4.
        /// Extensions are matched with case-sensitive string equality, so "X.PDF" is not counted.
        /// </summary>
        public static int ElemetsInBaseDir
        {
            get
            {
                if (!Directory.Exists(DataManager.Get<ISettingsManager>().Settings.DocPath))
                {
                    return 0;
                }

                DirectoryInfo d = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);
                DirectoryInfo[] dirs = d.GetDirectories("*", SearchOption.TopDirectoryOnly);

                FileInfo[] pdfs = d.GetFiles("*", SearchOption.TopDirectoryOnly).Where(f => f.Extension == ".mb" || f.Extension == ".pdf").ToArray();
                return dirs.Count() + pdfs.Count();
            }
        }

        /// <summary>
        /// Returns the direct subfolders of DocPath/baseDir, leaving out those ending in .mbp or
        /// .app, or an empty list when that folder does not exist.
        /// </summary>
        public static List<DirectoryInfo> GetFolders(string baseDir, bool subDirectory = false)
        {
            string baseFolder = Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, baseDir);
            if (!Directory.Exists(baseFolder))
            {
                return new List<DirectoryInfo>();
            }

            DirectoryInfo d = new DirectoryInfo(baseFolder);
            DirectoryInfo[] dirs = d.GetDirectories("*", SearchOption.TopDirectoryOnly);

            var onlyBaseDir = from DirectoryInfo di in dirs
						where di.Extension != ".mbp" && di.Extension != ".app"
						select di;

			return onlyBaseDir.ToList();

        }

        /// <summary>
        /// Number of .mb and .pdf files directly in SharedPath, plus whatever the Android hook
        /// reports while the first-run import is still pending.
        /// </summary>
        public static int DocumentsToImport
        {
            get
            {
				int pubValue = 0;

				string sharedFolder = DataManager.Get<ISettingsManager>().Settings.SharedPath;

				DirectoryInfo d = new DirectoryInfo(sharedFolder);
				FileInfo[] pdfs = d.GetFiles("*", SearchOption.TopDirectoryOnly).Where(f => f.Extension == ".mb" || f.Extension == ".pdf").ToArray();

				pubValue = pdfs.Length;


                if (!DataManager.Get<IPreferencesManager>().Preferences.DocImported && AndroidCountFunc != null)
                {
                    pubValue += AndroidCountFunc("");
                }
				
                return pubValue;
            }
        }

        /// <summary>
        /// Runs the one-time Android hook if pending. Then it processes every top-level file in
        /// SharedPath. Archives are extracted into DocPath and PDFs are copied there with
        /// overwrite.
        /// </summary>
        public static void ImportDocuments(bool integrated = false)
        {
            // DocPath must exist before archives are extracted or PDFs are copied into it.
            CreateDocFolder();

            string sharedFolder = DataManager.Get<ISettingsManager>().Settings.SharedPath;

            if (!DataManager.Get<IPreferencesManager>().Preferences.DocImported)
            {

				if(AndroidCopyFunc != null)
				{
					AndroidCopyFunc();
				}

				// The flag is set and saved even when no Android hook is registered, so neither
				// the hook nor its extra count in DocumentsToImport runs again.
				DataManager.Get<IPreferencesManager>().Preferences.DocImported = true;
				DataManager.Get<IPreferencesManager>().Save();
            }

            DirectoryInfo d = new DirectoryInfo(sharedFolder);

            // Get all files
            FileInfo[] files = d.GetFiles("*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo f in files)
            {
                if (f.Extension == ".mb")
                {
                    // A false result skips the Delete below, leaving the archive in SharedPath to
                    // be retried on the next import.
                    if (!UnzipDocument(f.FullName, DataManager.Get<ISettingsManager>().Settings.DocPath))
                        continue;
                }
                else if (f.Extension == ".pdf")
                {
                    // Overwrite is true, so a PDF already in DocPath with the same name is
                    // replaced.
                    f.CopyTo(DataManager.Get<ISettingsManager>().Settings.DocPath + "/" + f.Name, true);
					if (OnCopyPDF != null)
					{
						OnCopyPDF(DataManager.Get<ISettingsManager>().Settings.DocPath + "/" + f.Name);
					}
					
                }
                // Every top-level file in the shared folder is removed after processing, including
                // files that are neither .mb nor .pdf, but not an archive whose extraction failed.
                f.Delete();
            }
        }

        /// <summary>
        /// First-run seeding, done only while DocImported is false. It empties DocPath completely,
        /// both files and folders recursively. It then looks in a "pub" folder resolved against the
        /// current working directory. From there it takes at most one .mb or .pdf file and at most
        /// one .app or .mbp folder. The flag is saved even when "pub" does not exist.
        /// </summary>
        public static void ImportDocumentSingle()
        {
            CreateDocFolder();

            string sharedFolder = DataManager.Get<ISettingsManager>().Settings.SharedPath;

            if (!DataManager.Get<IPreferencesManager>().Preferences.DocImported)
            {
                DirectoryInfo d = new DirectoryInfo(DataManager.Get<ISettingsManager>().Settings.DocPath);

                // Get all files
                FileInfo[] files = d.GetFiles();
                foreach (FileInfo f in files)
                {
                    f.Delete();
                }

                DirectoryInfo[] dirs = d.GetDirectories();
                foreach (DirectoryInfo di in dirs)
                {
                    di.Delete(true);
                }

                DirectoryInfo dir = new DirectoryInfo("pub");
                if (dir.Exists)
                {
                    //Ricerca di mb o pdf...
                    d = new DirectoryInfo("pub");
                    foreach (FileInfo f in d.GetFiles("*", SearchOption.TopDirectoryOnly))
                    {
                        if (f.Extension == ".mb" || f.Extension == ".pdf")
                        {
                            // Files whose name already exists in SharedPath are skipped, leaving
                            // them for ImportDocuments to handle.
                            if (!File.Exists(Path.Combine(sharedFolder, f.Name)))
                            {
                                if (f.Extension == ".mb")
                                {
                                    UnzipDocument(f.FullName, DataManager.Get<ISettingsManager>().Settings.DocPath);
                                    // The break ends the search after the first eligible file in
                                    // GetFiles order, whether it is an archive or a PDF. The
                                    // UnzipDocument result is ignored.
                                    break;
                                }
                                else
                                {
                                    // No overwrite flag is needed here because DocPath was emptied
                                    // just above.
                                    f.CopyTo(Path.Combine(DataManager.Get<ISettingsManager>().Settings.DocPath, f.Name));
                                    break;
                                }
                            }
                        }

                    }

                    foreach (DirectoryInfo f in d.GetDirectories("*", SearchOption.TopDirectoryOnly))
                    {
                        if (f.Extension == ".app" || f.Extension == ".mbp")
                        {
                            // Only the first .app or .mbp folder found is embedded.
                            CopyEmbedPubFolder(f);
                            break;
                        }
                    }
                }
                DataManager.Get<IPreferencesManager>().Preferences.DocImported = true;
                DataManager.Get<IPreferencesManager>().Save();
            }

        }

        public static void CreateDocFolder()
        {
            if (!Directory.Exists(DataManager.Get<ISettingsManager>().Settings.DocPath))
            {
                Directory.CreateDirectory(DataManager.Get<ISettingsManager>().Settings.DocPath);
            }

        }

        /// <summary>
        /// Returns false when reading or extracting the archive threw, so the caller keeps it.
        /// </summary>
        public static bool UnzipDocument(string zipFile, string outDir)
        {

            // Unpacks a .mb archive into outDir/<id>.mbp. It first looks for index.xml at the
            // archive root. Failing that, it checks each directory entry for an index.xml directly
            // inside it. For an entry "Book/", it looks up "Book/index.xml"; if found, srcRoot
            // becomes "Book".
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(zipFile);
                zf = new ZipFile(fs);

                string srcRoot = "";
                ZipEntry index = zf.GetEntry("index.xml");
                if (index == null)
                {
                    foreach (var z in zf)
                    {
                        var zipEntry = (ZipEntry)z;
                        if (zipEntry.IsDirectory)
                        {
                            // Directory entry names end in '/', so plain concatenation forms the
                            // child path. Only archives that contain explicit directory entries
                            // can be matched this way.
                            index = zf.GetEntry(zipEntry.Name + "index.xml");
                            if (index != null)
                            {
                                srcRoot = zipEntry.Name.Trim('/');
                                break;
                            }
                        }
                    }
                }
                if (index == null)
                {
                    // Nothing is written, but true is returned, so ImportDocuments deletes the
                    // archive.
                    return true;
                }

                Stream zipStream = zf.GetInputStream(index);

                XDocument xDoc = XDocument.Load(zipStream);

                // If neither root element exists, pubEl is null. The next line then throws, and
                // the catch returns false.
                XElement pubEl = xDoc.Element("mb_pubblicazione");
                if (pubEl == null)
                {
                    pubEl = xDoc.Element("mb_documento");
                }

                string pubID = XMLUtils.GetStringValue(pubEl.Attribute("idPubblicazione"));

                string pubRoot = Path.Combine(outDir, pubID + ".mbp");
                // An id such as "../x" would resolve outside outDir. The whole archive is then
                // skipped, and true is returned.
                if (!IsInsideFolder(pubRoot, outDir))
                {
                    return true;
                }

                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        // Non trattare le directory!
                        continue;
                    }

                    // Any entry with "__MACOSX" anywhere in its path is ignored.
                    if (zipEntry.Name.Contains("__MACOSX"))
                    {
                        continue;
                    }

                    string entryFileName = zipEntry.Name;
                    if (srcRoot.Length > 0)
                    {
                        // With srcRoot set, the name goes through ReplaceFirst. Slashes are then
                        // trimmed from both ends, and doubled slashes are collapsed, so files land
                        // relative to the publication folder.
                        entryFileName = entryFileName.ReplaceFirst(srcRoot, "").Trim('/').Replace("//", "/");
                    }

                    // Manipulate the output filename here as desired.
                    String fullZipToPath = Path.Combine(pubRoot, entryFileName);
                    // Entries that resolve outside pubRoot are skipped one by one, while the rest
                    // of the archive is still extracted.
                    if (!IsInsideFolder(fullZipToPath, pubRoot))
                    {
                        continue;
                    }

                    byte[] buffer = new byte[8192];

                    Stream zipStreamfile = zf.GetInputStream(zipEntry);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // File.Create truncates any existing file. Re-importing the same id therefore
                    // overwrites matching files, but files absent from the new archive are kept.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStreamfile, streamWriter, buffer);

                        Utils.WriteLog("estratto: " + zipEntry.Name, "");
						if (OnCopyFile != null)
						{
							OnCopyFile(fullZipToPath);
						}
                    }
                }

                // Runs only after all entries are written, because note.xml is read from the
                // extracted folder.
                Utils.WriteLog("Integro le note", "");
                string noteFile = Path.Combine(pubRoot, "note.xml");
                if (File.Exists(noteFile))
                {
                    NoteManager.MergeDefaultNotes(noteFile, pubID);
                    Utils.WriteLog("Note integrate", "");
                }
                else
                {
                    Utils.WriteLog("Note non presenti", "");
                }

                if (DataManager.Get<ISettingsManager>().Settings.Ibeacon)
                {
                    MbeaconManager.SaveDevice();
                    MbeaconManager.LoadDevices();
                }
            }
            catch (Exception e)
            {
                // Every failure is printed, and files already extracted stay on disk. Callers
                // cannot tell an archive without index.xml from one that was extracted.
                Console.WriteLine(e.Message);
                return false;
            }
            finally
            {

                if (zf != null)
                {
                    // The finally block also runs on the early returns above. Setting
                    // IsStreamOwner makes Close release the FileStream opened from zipFile as
                    // well.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
            return true;
        }

        /**
         * Copia tutte le cartelle con estensione .app nelle library
         * */
        public void CopyAppFolders()
        {
            string appFolder = "pub";
            DirectoryInfo baseDir = new DirectoryInfo(appFolder);
            DirectoryInfo[] dirs = baseDir.GetDirectories("*.app", SearchOption.TopDirectoryOnly);
            string sharedFolder = DataManager.Get<ISettingsManager>().Settings.SharedPath;

            foreach (DirectoryInfo dir in dirs)
            {
                if (!Directory.Exists(Path.Combine(sharedFolder, dir.Name)))
                {

                    CopyAll(dir, new DirectoryInfo(Path.Combine(sharedFolder, dir.Name)));


                }
            }
        }

        /// <summary>
        /// Copies an unpacked publication folder into DocPath/&lt;id&gt;.mbp. The id is read from
        /// the folder's index.xml, and the copy is skipped when index.xml is missing or the id is
        /// empty. An existing target is removed first via Delete, which also refreshes beacon
        /// devices when that setting is on. This makes the result an exact copy rather than a
        /// merge.
        /// </summary>
        private static void CopyEmbedPubFolder(DirectoryInfo dir)
        {
            if (!File.Exists(Path.Combine(dir.FullName, "index.xml")))
            {
                return;
            }

            XDocument xDoc = XDocument.Load(Path.Combine(dir.FullName, "index.xml"));

            XElement pubEl = xDoc.Element("mb_pubblicazione");
            if (pubEl == null)
            {
                pubEl = xDoc.Element("mb_documento");
            }

            string pubID = XMLUtils.GetStringValue(pubEl.Attribute("idPubblicazione"));

            if (pubID == "")
            {
                return;
            }

            string docFolder = DataManager.Get<ISettingsManager>().Settings.DocPath;

            string embedFolder = Path.Combine(docFolder, pubID + ".mbp");
            if (!IsInsideFolder(embedFolder, docFolder))
            {
                return;
            }

            if (Directory.Exists(embedFolder))
            {
                Delete(embedFolder);
            }


            CopyAll(dir, new DirectoryInfo(embedFolder));

        }


        /// <summary>
        /// The root is normalised to end with exactly one separator, so "/docs2/a" is not inside
        /// "/docs". The path equal to the root itself, "/docs", also returns false. Comparison is
        /// ordinal and case-sensitive, and an empty baseDir means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseDir)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Recursively copies every file and subfolder, overwriting same-named files in the target.
        /// Files already in the target but not in the source are kept. OnCopyFile is raised once
        /// per copied file.
        /// </summary>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
				if (OnCopyFile != null)
				{
					OnCopyFile(Path.Combine(target.ToString(), fi.Name));
				}
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Deletes a folder recursively, or else treats the path as a file. Any exception is logged
        /// and turned into false. When beacons are enabled, devices are saved and reloaded after a
        /// successful delete.
        /// </summary>
        public static bool Delete(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    var dir = new DirectoryInfo(path);
                    dir.Delete(true);
                }
                else
                {
                    var file = new FileInfo(path);
                    file.Delete();
                }

                if (DataManager.Get<ISettingsManager>().Settings.Ibeacon)
                {
                    MbeaconManager.SaveDevice();
                    MbeaconManager.LoadDevices();
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog("Errore elimina " + path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same deletion as the path overload, applied to pub.Path. Instead of reloading all beacon
        /// devices, it removes only the device keyed by pub.LocalPath.
        /// </summary>
        public static bool Delete(Pubblicazione pub)
        {
            try
            {
                if (Directory.Exists(pub.Path))
                {
                    var dir = new DirectoryInfo(pub.Path);
                    dir.Delete(true);
                }
                else
                {
                    var file = new FileInfo(pub.Path);
                    file.Delete();
                }

                if (DataManager.Get<ISettingsManager>().Settings.Ibeacon)
                {
                    MbeaconManager.DeleteDevice(pub.LocalPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog("Errore elimina " + pub.Path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Recursively collects folders ending in .mbp and does not descend into them. Given
        /// root/A/B.mbp, root/A/B.mbp/C.mbp and root/D.mbp, it returns B.mbp and D.mbp. The result
        /// is an empty array when nothing matches.
        /// </summary>
        public static DirectoryInfo[] GetDirectories(string dir)
        {
            List<DirectoryInfo> files = new List<DirectoryInfo>();

            DirectoryInfo d = new DirectoryInfo(dir);
            DirectoryInfo[] dirs = d.GetDirectories();
            foreach (DirectoryInfo subDir in dirs)
            {
                if (subDir.Extension == ".mbp")
                {
                    files.Add(subDir);
                    // Ok, ricerca completata.
                }
                else
                {
                    DirectoryInfo[] subDirs = GetDirectories(subDir.FullName);
                    if (subDirs.Count() > 0)
                    {
                        // Recupera la lista delle sottocartelle...
                        files.AddRange(subDirs.ToList());
                    }

                }
            }

            if (files.Count > 0)
            {
                return files.ToArray();
            }

            return new DirectoryInfo[0];

        }

        /// <summary>
        /// Collects PDFs directly in dir plus those found by recursing into every subfolder except
        /// .mbp folders. Each folder's own PDFs come before those of its subfolders.
        /// </summary>
        public static FileInfo[] GetPdfFiles(string dir)
        {
            List<FileInfo> files = new List<FileInfo>();

            DirectoryInfo d = new DirectoryInfo(dir);
            DirectoryInfo[] dirs = d.GetDirectories();

            files.AddRange(d.GetFiles("*.pdf", SearchOption.TopDirectoryOnly));

            foreach (DirectoryInfo subDir in dirs)
            {

                // Non considero gli .pdf all'interno delle pubblicazioni
                if (subDir.Extension != ".mbp")
                {
                    files.AddRange(GetPdfFiles(subDir.FullName));
                }
            }

            if (files.Count > 0)
            {
                return files.ToArray();
            }

            return new FileInfo[0];
        }
    }
}
