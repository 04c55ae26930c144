using System;
using System.IO;
using Syriren.Engine.Context;

namespace Syriren.System.Helper
{
    public static class PathManager
    {
        /// <summary>
        /// Last segment of a '\' or '/' separated path, optionally without its extension. "" for null.
        /// </summary>
        public static string GetFilename(string i_sPath, bool i_bNoExtension)
        {
            if (string.IsNullOrEmpty(i_sPath))
            {
                return "";
            }

            int separator = i_sPath.LastIndexOfAny(new char[] { '\\', '/' });
            string sName = i_sPath.Substring(separator + 1);

            if (i_bNoExtension)
            {
                int dot = sName.LastIndexOf('.');
                if (dot > 0)
                {
                    sName = sName.Substring(0, dot);
                }
            }
            return sName;
        }

        /// <summary>
        /// Turns a file path under the content folder (absolute or not, with or without ".xnb") into the
        /// asset name that LoadContent takes, e.g. "2d\Level\Scene2d\World1\Begin".
        /// </summary>
        public static string GetContentManagerRelativePath(string i_sPath)
        {
            if (string.IsNullOrEmpty(i_sPath))
            {
                return "";
            }

            string sPath = ToSystemPath(i_sPath);
            string sRoot = GetContentRoot();

            if (Path.IsPathRooted(sPath))
            {
                sPath = Path.GetFullPath(sPath);
                if (sPath.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase))
                {
                    sPath = sPath.Substring(sRoot.Length);
                }
            }
            else
            {
                // relative to the executable: drop the content folder in front
                string sRelativeRoot = ToSystemPath(ContentRootDirectory()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (sPath.StartsWith(sRelativeRoot, StringComparison.OrdinalIgnoreCase))
                {
                    sPath = sPath.Substring(sRelativeRoot.Length);
                }
            }

            sPath = sPath.TrimStart(Path.DirectorySeparatorChar);
            if (sPath.EndsWith(".xnb", StringComparison.OrdinalIgnoreCase))
            {
                sPath = sPath.Substring(0, sPath.Length - 4);
            }

            return sPath.Replace(Path.DirectorySeparatorChar, '\\');
        }

        /// <summary>
        /// A path as written in the code ('\' separators, relative to the executable) made usable by the OS.
        /// </summary>
        internal static string ToSystemPath(string i_sPath)
        {
            string sPath = i_sPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(sPath))
            {
                return sPath;
            }
            return Path.GetFullPath(sPath);
        }

        /// <summary>
        /// A path relative to the executable's folder (as the content root is) made absolute.
        /// </summary>
        internal static string ToAbsolutePath(string i_sPath)
        {
            string sPath = ToSystemPath(i_sPath);
            if (!Path.IsPathRooted(sPath))
            {
                sPath = Path.Combine(AppContext.BaseDirectory, sPath);
            }
            return Path.GetFullPath(sPath);
        }

        private static string ContentRootDirectory()
        {
            return ContextManager.Singleton().ContentManager.RootDirectory;
        }

        private static string GetContentRoot()
        {
            return ToAbsolutePath(ContentRootDirectory()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
