using System;
using System.Collections.Generic;
using System.Reflection;

namespace Syriren.Engine.System.Helper
{
    public static class Helpers
    {
        public static string PROJECT_NAME = "";

        private static Dictionary<string, Type> ms_typeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Finds a type from a full name ("Syriren.Game.Menu.MainMenu") or an assembly-qualified name,
        /// whatever assembly name it carries (scene files were written by another build). Returns null
        /// for anything else, e.g. a template asset path ("2d\\Actor2d\\Ball").
        /// </summary>
        public static Type GetType(string i_sTypeName)
        {
            if (string.IsNullOrEmpty(i_sTypeName))
            {
                return null;
            }

            Type type;
            lock (ms_typeCache)
            {
                if (ms_typeCache.TryGetValue(i_sTypeName, out type))
                {
                    return type;
                }
            }

            type = FindType(i_sTypeName);

            lock (ms_typeCache)
            {
                ms_typeCache[i_sTypeName] = type;
            }
            return type;
        }

        private static Type FindType(string i_sTypeName)
        {
            // asset paths are never type names
            if (i_sTypeName.IndexOf('\\') >= 0 || i_sTypeName.IndexOf('/') >= 0)
            {
                return null;
            }

            string sFullName = i_sTypeName;
            int comma = sFullName.IndexOf(',');
            if (comma >= 0)
            {
                sFullName = sFullName.Substring(0, comma);
            }
            sFullName = sFullName.Trim();
            if (sFullName.Length == 0)
            {
                return null;
            }

            // the game assembly first, then whatever else is loaded
            Type type = typeof(Helpers).Assembly.GetType(sFullName, false);
            if (type != null)
            {
                return type;
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    type = assembly.GetType(sFullName, false);
                }
                catch (Exception)
                {
                    type = null;
                }

                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }
    }
}
