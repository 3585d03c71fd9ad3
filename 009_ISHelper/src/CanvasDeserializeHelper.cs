using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace IS.Helper
{
    public static class CanvasDeserializeHelper
    {
        /// <summary>
        /// When the attribute names an image file outside the images folder (a full path or file
        /// URI), copies it into the folder, under a new name if another file there has its name,
        /// and points the attribute at the copy ("images/name"). Colours and names of images
        /// already in the folder are left as they are.
        /// </summary>
        public static void SaveAndRenameImg2Folder(XmlNode node, string attributeName, string imagesFolder)
        {
            var attribute = node == null || node.Attributes == null ? null : node.Attributes.GetNamedItem(attributeName);
            if (attribute == null || string.IsNullOrEmpty(imagesFolder) || string.IsNullOrWhiteSpace(attribute.Value))
            {
                return;
            }
            Uri uri;
            if (!Uri.TryCreate(attribute.Value, UriKind.Absolute, out uri) || !uri.IsFile || !File.Exists(uri.LocalPath))
            {
                return;
            }
            var source = uri.LocalPath;
            Directory.CreateDirectory(imagesFolder);
            var name = Path.GetFileName(source);
            var target = Path.Combine(imagesFolder, name);
            for (int i = 1; File.Exists(target) && !SameContent(source, target); i++)
            {
                name = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(source), i, Path.GetExtension(source));
                target = Path.Combine(imagesFolder, name);
            }
            if (!File.Exists(target))
            {
                File.Copy(source, target);
            }
            attribute.Value = "images/" + Uri.EscapeDataString(name);
        }

        private static bool SameContent(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase)
                || File.ReadAllBytes(a).SequenceEqual(File.ReadAllBytes(b));
        }
    }
}
