/*
 * Packs a single file into a ZIP archive and extracts every entry of an archive into a folder,
 * using SharpZipLib streams and the shared password field. Each method returns true when it
 * completes. After any exception it logs through AppLog and returns false, so no exception reaches
 * the caller.
 */
#region

using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using track.infrastructure.logging;

#endregion

namespace track.infrastructure.export.Helpers
{
    public static class ZipHelper
    {
        /// <summary>
        /// Both methods use this field, so an archive made by ZipPack is opened with the same
        /// password by ZipUnPack.
        /// </summary>
        private static readonly string _zipPassword = "<ZIP_PASSWORD>";

        public static bool ZipPack(string sourceFilePath, string destinationFileName)
        {
            var result = false;
            try
            {
                // File.Create overwrites any existing destination, and the archive is created even
                // when the source file is missing.
                using (var fileStream = File.Create(destinationFileName))
                {
                    using (var zipStream = new ZipOutputStream(fileStream))
                    {
                        if (!string.IsNullOrEmpty(_zipPassword))
                        {
                            zipStream.Password = _zipPassword;
                        }

                        // Level 9 is the strongest deflate compression SharpZipLib offers.
                        zipStream.SetLevel(9);

                        // A missing source is only logged: the method still finishes an empty
                        // archive and returns true.
                        if (File.Exists(sourceFilePath))
                        {
                            AppLog.Log.Debug($"Add File:[{sourceFilePath}] to Zip:[{destinationFileName}]");

                            // The entry name is only the file name, without its folder. Size is
                            // set from the file length before the data is copied.
                            var entry = new ZipEntry(Path.GetFileName(sourceFilePath)) { DateTime = DateTime.Now, Size = new FileInfo(sourceFilePath).Length };
                            zipStream.PutNextEntry(entry);

                            using (var sourceStream = File.OpenRead(sourceFilePath))
                            {
                                sourceStream.CopyTo(zipStream);
                            }
                        }
                        else
                        {
                            AppLog.Log.Debug($"Error Adding File:[{sourceFilePath}] to Zip:[{destinationFileName}]. Can't Find the File");
                        }

                        zipStream.Finish();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Log.Error(ex.Message, ex);
                result = false;
            }

            return result;
        }

        public static bool ZipUnPack(string zipFilePath, string destinationPath)
        {
            var result = false;
            try
            {
                using (var fileStream = File.OpenRead(zipFilePath))
                {
                    using (var zipStream = new ZipInputStream(fileStream))
                    {
                        if (!string.IsNullOrEmpty(_zipPassword))
                        {
                            zipStream.Password = _zipPassword;
                        }

                        // basePath is the fully resolved destination with a trailing separator.
                        // This makes the StartsWith check below match only paths inside the
                        // folder, not a sibling folder that shares its prefix.
                        var basePath = Path.GetFullPath(Path.Combine(destinationPath, "."));
                        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            basePath += Path.DirectorySeparatorChar;
                        }

                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            var destinationFile = Path.Combine(destinationPath, entry.Name);
                            var fullDestinationFile = Path.GetFullPath(destinationFile);
                            // Entries whose names resolve outside the destination, such as through
                            // ".." segments or a rooted path, are logged and skipped rather than
                            // written.
                            if (!fullDestinationFile.StartsWith(basePath, StringComparison.Ordinal))
                            {
                                AppLog.Log.Debug($"Skipping file: [{entry.Name}]. It resolves outside destination: [{destinationPath}]");
                                continue;
                            }

                            AppLog.Log.Debug($"Extracting file: [{entry.Name}] to destination: [{destinationFile}]");

                            // No folders are created here. An entry inside a missing subfolder
                            // makes File.Create throw, which ends extraction and returns false.
                            using (var destinationStream = File.Create(destinationFile))
                            {
                                zipStream.CopyTo(destinationStream);
                            }
                        }

                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Log.Error(ex.Message, ex);
                result = false;
            }

            return result;
        }
    }
}
