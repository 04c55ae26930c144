/*
 * Lists a content folder so it can be browsed on screen and an entry picked from it. The
 * constructor resolves the root to an absolute path, and Refresh rebuilds the entry list each time
 * the current folder changes. GetSelection turns the mouse position into a line index using the
 * same fixed line height that Render steps by, so both must be given the same list position.
 * MoveTo only acts on folder entries, while a file entry's path is read back through GetFullPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Syriren.Engine.Graphics;
using Syriren.System.Input;

namespace Syriren.System.Helper
{
    /// <summary>
    /// A browsable listing of a content folder (debug level selection): sub-folders first, then the
    /// assets (.xnb) of the current folder; ".." leads back up while below the root.
    /// </summary>
    public class DirectoryStructure
    {
        private const float DIRECTORYSTRUCTURE_LINE_HEIGHT = 10f;
        private const int DIRECTORYSTRUCTURE_FONT = (int)FontData.FontType.FontType_Menu;
        private static readonly Color DIRECTORYSTRUCTURE_SELECTED_COLOR = Color.Yellow;
        private static readonly Color DIRECTORYSTRUCTURE_DIRECTORY_COLOR = Color.LightBlue;
        private static readonly Color DIRECTORYSTRUCTURE_FILE_COLOR = Color.White;

        private class Entry
        {
            public string m_sName;
            public string m_sFullPath;
            public bool m_bDirectory;
        }

        private string m_sRoot;
        private string m_sCurrent;
        private List<Entry> m_entries = new List<Entry>();

        public DirectoryStructure(string i_sRoot)
        {
            // The trailing separator is trimmed because Refresh compares m_sCurrent with m_sRoot
            // ordinally, and Path.GetDirectoryName returns parent paths without one; this way,
            // climbing back through ".." lands on a string equal to the root and the ".." line
            // disappears.
            m_sRoot = Path.TrimEndingDirectorySeparator(PathManager.ToAbsolutePath(i_sRoot));
            m_sCurrent = m_sRoot;
            Refresh();
        }

        public int Count
        {
            get { return m_entries.Count; }
        }

        /// <summary>
        /// Height of one line of the listing.
        /// </summary>
        public float SelectionOffset
        {
            get { return DIRECTORYSTRUCTURE_LINE_HEIGHT; }
        }

        /// <summary>
        /// Index of the line under the mouse for a listing drawn at i_vListPos, -1 when none.
        /// </summary>
        public int GetSelection(Vector2 i_vListPos)
        {
            Vector2 mouse = InputManager.Singleton.GetMousePosition();
            if (mouse.Y < i_vListPos.Y || mouse.X < i_vListPos.X)
            {
                return -1;
            }

            // The horizontal position is only checked on the left side. For example, with the list
            // at Y=100 and the mouse at Y=125, (125-100)/10 = 2.5 truncates to 2, which is the
            // third line.
            int index = (int)((mouse.Y - i_vListPos.Y) / DIRECTORYSTRUCTURE_LINE_HEIGHT);
            if (index >= m_entries.Count)
            {
                return -1;
            }
            return index;
        }

        public bool IsDirectory(int i_index)
        {
            // Out-of-range indexes, including the -1 from GetSelection, give false, so MoveTo(-1)
            // does nothing.
            return i_index >= 0 && i_index < m_entries.Count && m_entries[i_index].m_bDirectory;
        }

        /// <summary>
        /// Opens the folder at i_index.
        /// </summary>
        public void MoveTo(int i_index)
        {
            if (!IsDirectory(i_index))
            {
                return;
            }
            m_sCurrent = m_entries[i_index].m_sFullPath;
            Refresh();
        }

        public string GetFullPath(int i_index)
        {
            if (i_index < 0 || i_index >= m_entries.Count)
            {
                // An empty string, not null, is returned for an index outside the list.
                return "";
            }
            return m_entries[i_index].m_sFullPath;
        }

        public void Render(int i_selection, Vector2 i_vPos)
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 pos = i_vPos;

            for (int i = 0; i < m_entries.Count; ++i)
            {
                Entry entry = m_entries[i];
                Color color = entry.m_bDirectory ? DIRECTORYSTRUCTURE_DIRECTORY_COLOR : DIRECTORYSTRUCTURE_FILE_COLOR;
                // The selection colour replaces the folder or file colour.
                if (i == i_selection)
                {
                    color = DIRECTORYSTRUCTURE_SELECTED_COLOR;
                }

                string sText = entry.m_bDirectory ? "[" + entry.m_sName + "]" : entry.m_sName;
                renderer.DrawText(DIRECTORYSTRUCTURE_FONT, pos, sText, color);
                pos.Y += DIRECTORYSTRUCTURE_LINE_HEIGHT;
            }
        }

        private void Refresh()
        {
            m_entries.Clear();

            // ".." is added first, so when it is shown it is always entry 0; it is left out at the
            // root so the listing cannot climb above it.
            if (!string.Equals(m_sCurrent, m_sRoot, StringComparison.Ordinal))
            {
                Entry parent = new Entry();
                parent.m_sName = "..";
                parent.m_sFullPath = Path.GetDirectoryName(m_sCurrent);
                parent.m_bDirectory = true;
                m_entries.Add(parent);
            }

            // For a folder that no longer exists, the list keeps only the ".." entry (or is empty
            // at the root).
            if (!Directory.Exists(m_sCurrent))
            {
                return;
            }

            List<string> directories = new List<string>(Directory.GetDirectories(m_sCurrent));
            // Case-insensitive ordinal sorting keeps the order the same whatever order the file
            // system enumerates in.
            directories.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string sDirectory in directories)
            {
                Entry entry = new Entry();
                entry.m_sName = Path.GetFileName(sDirectory);
                entry.m_sFullPath = sDirectory;
                entry.m_bDirectory = true;
                m_entries.Add(entry);
            }

            // Only compiled .xnb assets are listed, and they are shown without the extension.
            List<string> files = new List<string>(Directory.GetFiles(m_sCurrent, "*.xnb"));
            files.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string sFile in files)
            {
                Entry entry = new Entry();
                entry.m_sName = Path.GetFileNameWithoutExtension(sFile);
                entry.m_sFullPath = sFile;
                entry.m_bDirectory = false;
                m_entries.Add(entry);
            }
        }
    }
}
