using System;
using System.IO;
using System.IO.Compression;

namespace EGooglePeopleReplicator
{
    /// <summary>
    /// The Authstore ist the location of the GoogleAuth Databse
    /// The class provides the functions that allow the zip and unzip storage location
    /// as well as allow it to be passed to and from C#.
    /// </summary>
    internal static class EGoogleAuthstore
    {
        /// <summary>
        /// unblock base64 the passed in string and create the location on the harddrive
        /// </summary>
        /// <param name="bOverwrite"></param>
        /// <param name="base64Archive"></param>
        /// <param name="sClientId"></param>
        /// <returns></returns>
        public static bool AuthstoreFolderFromBase64(bool bOverwrite, string base64Archive, string sClientId)
        {
            // Return the default folder for the Store, this may be overwriten by the databases
            EStatics.GoogleAuthStorePath(sClientId);
            
            // Null or empty archive skips extraction entirely and still reports true; any existing
            // store on disk stays as it is.
            if (base64Archive != null && base64Archive.Length > 0)
            {
                string sPathZip = Path.GetTempFileName();

                using (Stream fileStream = File.Create (sPathZip))
                {
                    byte[] decodedBytes;
                    // FromBase64String throws FormatException on malformed input, leaving the temp
                    // file behind because the delete below is never reached.
                    decodedBytes = Convert.FromBase64String(base64Archive);
                    fileStream.Write(decodedBytes, 0, decodedBytes.Length);
                    
                    // Closing here flushes the bytes so ZipFile.Open below can read the complete
                    // archive from the same path.
                    fileStream.Close();

                    if (bOverwrite)
                    {
                        // select all subfolders we create everything if overwrite 
                        DirectoryInfo directoryInfoTarget = Directory.CreateDirectory(EStatics.GoogleAuthStorePathInternal);

                        using (ZipArchive archive = ZipFile.Open(sPathZip, ZipArchiveMode.Read))
                        {
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                // Entries with an empty Name are directory entries (path ends in a
                                // separator), so only the folder is created.
                                if (entry.Name.Length == 0)
                                {
                                    Directory.CreateDirectory(EntryPathInFolder(directoryInfoTarget.FullName, entry.FullName));
                                    continue;
                                }

                                string fileDestinationPath = EntryPathInFolder(directoryInfoTarget.FullName, entry.FullName);
                                // Parent folders are created per file because archives need not
                                // list directory entries before their files.
                                Directory.CreateDirectory(Path.GetDirectoryName(fileDestinationPath));
                                // Overwrite flag true replaces files already in the store, so a
                                // restored archive wins over local state.
                                ZipFileExtensions.ExtractToFile(entry, fileDestinationPath, true);
                            }
                        }
                    }
                    else
                    {
                        // !!! Will fail if user entry exists
                        ZipFile.ExtractToDirectory(sPathZip, EStatics.GoogleAuthStorePathInternal);
                    }
                }
                
                // Runs only after the using block has closed the stream; deleting while open would
                // fail on Windows.
                File.Delete(sPathZip);
                
            }
            // Always true; failures surface as exceptions rather than a false result.
            return true;
        }

        /// <summary>
        /// Resolve the full path of an archive entry below the given folder.
        /// </summary>
        private static string EntryPathInFolder(string sFolder, string sEntryName)
        {
            string sRoot = Path.GetFullPath(sFolder);
            // Trailing separator makes the prefix test exact, so a sibling like "store2" does not
            // pass as inside "store".
            if (!sRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                sRoot += Path.DirectorySeparatorChar;

            // GetFullPath collapses ".." segments, so an entry such as "../x" resolves outside the
            // root and is rejected below.
            string sFullPath = Path.GetFullPath(Path.Combine(sRoot, sEntryName));
            // Case-insensitive because Windows paths are case-insensitive.
            if (!sFullPath.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry is outside the target directory: " + sEntryName);

            return sFullPath;
        }

        /// <summary>
        /// Zip the AuthStore folder and return it in a base64 encoded string to be passed around
        /// between C++ and C#.
        /// </summary>
        /// <param name="base64Archive"></param>
        /// <returns></returns>
        public static bool AuthstoreFolderToBase64(out string base64Archive)
        {
            // Callers get an empty string, not null, when packing fails.
            base64Archive = String.Empty;
            try
            {
                // Create zip to temporary location
                string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // includeBaseDirectory false puts the store's contents at the archive root,
                // matching how AuthstoreFolderFromBase64 extracts them into the store folder.
                ZipFile.CreateFromDirectory(EStatics.GoogleAuthStorePathInternal, fileName, CompressionLevel.Optimal, false);

                // Read the file into a bytearray
                byte[] byteArray = File.ReadAllBytes(fileName);

                // Delete the file we just zipped
                File.Delete(fileName);
                
                // Return the zip archive encoded in a Base64 string.
                base64Archive = Convert.ToBase64String(byteArray);
                
                return true;
            }
            catch (Exception ex)
            {
                // Trace rethrows, so the return false below is reached only if Trace returns.
                EGooglePeopleLog.Trace(ex);
            }

            return false;
        }
    }
}
