/*
 * Holds the string table for the active language: a list of strings loaded through the context
 * manager from a file under the root path. Init stores the language file names and loads the first
 * one. Setting CurrentLanguage to a different index within the name array loads that language's
 * list. Strings are looked up by numeric index, and IDs past the end give a placeholder text.
 */
using System;
using System.Collections.Generic;
using Syriren.Engine.Context;

namespace Syriren.Engine.System.Localisation
{
    public class LocManager
    {
        public static string LOCMANAGER_ROOT_PATH = "Global\\Loc\\";
        static LocManager ms_singleton = null;
        string[] m_languages;
        List<string> m_strings = new List<string>();
        /// <summary>
        /// Stays -1 until Init runs, so Init's assignment of 0 counts as a change and triggers a
        /// load.
        /// </summary>
        int m_iCurrentLanguage = -1;

        public LocManager()
        {
            ms_singleton = this;
        }

        public static LocManager Singleton
        {
            get
            {
                if (ms_singleton == null)
                    new LocManager();
                return(ms_singleton);
            }
        }

        public int CurrentLanguage
        {
            get { return (m_iCurrentLanguage); }
            set
            {
                if (m_languages == null)
                    return;
                // Assigning the current index does nothing, so the list is not reloaded.
                if(value != m_iCurrentLanguage && value < m_languages.Length)
                {
                    m_iCurrentLanguage = value;
                    Load(m_languages[value]);
                }
            }
        }

        public void Init(string[] l_languages)
        {
            m_languages = l_languages;
            this.CurrentLanguage = 0;
        }

        private void Load(string i_sFilename)
        {
            m_strings = ContextManager.Singleton().LoadContent<List<string>>(LOCMANAGER_ROOT_PATH + i_sFilename);
        }

        /// <summary>
        /// Values start at 330 and rise by one, so LEVEL_NAME is 331 and
        /// PATH_HOWTOPLAY_2DSCREENS_KB is 335.
        /// </summary>
        public enum TextIDs
        {
            BLANK = 330,
            LEVEL_NAME,
            POPUP_BACK_TO_MAP,
            POPUP_QUIT_WORLD,
            PATH_HOWTOPLAY_2DSCREENS,
            PATH_HOWTOPLAY_2DSCREENS_KB,
        }

        public string GetString(uint i_stringID)
        {
            return GetString((int)i_stringID);
        }

        public string GetString(int i_stringID)
        {
            // IDs at or past the list length return the fixed text INVALID STRING instead of
            // throwing. Before Init the list is empty, so every lookup gets it.
            if (i_stringID < m_strings.Count)
                return (m_strings[i_stringID]);
            return ("INVALID STRING");
        }

        /// <summary>
        /// Prints one CharacterRegion XML block per distinct character of the text, using numeric
        /// character references in the sprite font description format. For example, "aba" gives
        /// blocks for 97 and 98.
        /// </summary>
        public static void HackOuputCharacters(string text)
        {
            Dictionary<char, bool> sChars = new Dictionary<char, bool>();

            foreach(char c in text)
            {
                if (sChars.ContainsKey(c) == false)
                    sChars.Add(c, true);
            }
            foreach (char c in sChars.Keys)
            {
                Console.WriteLine("<CharacterRegion>");
                Console.WriteLine("    <Start>&#{0};</Start>", (int)c);
                Console.WriteLine("    <End>&#{0};</End>", (int)c);
                Console.WriteLine("</CharacterRegion>");
            }
        }
    }
}
