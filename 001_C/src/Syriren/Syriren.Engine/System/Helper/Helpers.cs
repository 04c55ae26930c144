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
            if (!ms_typeCache.TryGetValue(i_sTypeName, out type))
            {
                type = FindType(i_sTypeName);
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
                type = assembly.GetType(sFullName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }
    }
}
