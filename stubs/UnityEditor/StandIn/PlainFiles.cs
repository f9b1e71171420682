// Stand-in for the Unity editor's importers of plain files: a .cs file is a MonoScript, a text file a
// TextAsset, an image a (blank) Texture2D, a folder or any other file a DefaultAsset.
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor.StandIn
{
    internal static class PlainFiles
    {
        static readonly string[] k_TextExtensions =
        {
            ".txt", ".json", ".xml", ".csv", ".yaml", ".bytes", ".md", ".html", ".htm", ".fnt",
            ".asmdef", ".asmref", ".rsp", ".uss", ".uxml", ".tss", ".additionalfile",
        };

        static readonly string[] k_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".exr", ".tif", ".tiff" };

        public static Object Make(string path, string fullPath)
        {
            var extension = Path.GetExtension(path).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(path);
            if (extension == ".cs") return MonoScript.FromFile(path, File.ReadAllText(fullPath));
            if (Array.IndexOf(k_TextExtensions, extension) >= 0) return new TextAsset(File.ReadAllText(fullPath)) { name = name };
            if (Array.IndexOf(k_ImageExtensions, extension) >= 0) return new Texture2D(1, 1) { name = name };
            return new DefaultAsset { name = name };
        }
    }
}
