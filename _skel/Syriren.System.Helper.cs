using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.System.Helper
{
    public static class PathManager
    {
        public static string GetFilename(string i_sPath, bool i_bNoExtension) { return ""; }
        public static string GetContentManagerRelativePath(string i_sPath) { return ""; }
    }

    /// LevelSelection.cs: new DirectoryStructure(rootPath)
    public class DirectoryStructure
    {
        public DirectoryStructure(string i_sRoot) { }
        public int Count { get { return 0; } }
        public float SelectionOffset { get { return 0; } }
        public int GetSelection(Vector2 i_vListPos) { return -1; }
        public bool IsDirectory(int i_index) { return false; }
        public void MoveTo(int i_index) { }
        public string GetFullPath(int i_index) { return ""; }
        public void Render(int i_selection, Vector2 i_vPos) { }
    }
}
