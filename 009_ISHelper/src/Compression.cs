using System.IO;
using System.IO.Compression;

namespace IS.Helper
{
    /// <summary>
    /// Zips a folder into a file and back.
    /// </summary>
    public static class Compression
    {
        /// <summary>
        /// Writes the folder's files into the zip, replacing a zip already there.
        /// </summary>
        public static void ZipDirectory(string sourceFolder, string zipFile)
        {
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            ZipFile.CreateFromDirectory(sourceFolder, zipFile, CompressionLevel.Optimal, false);
        }

        /// <summary>
        /// Extracts the zip into the folder, replacing files already there.
        /// </summary>
        public static void UnzipDirectory(string zipFile, string targetFolder)
        {
            Directory.CreateDirectory(targetFolder);
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    var path = Path.GetFullPath(Path.Combine(targetFolder, entry.FullName.Replace('\\', '/')));
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
