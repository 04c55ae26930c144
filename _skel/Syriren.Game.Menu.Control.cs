using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Menu.Control
{
    /// selection item driven by an AnimatedObject2d (MainMenu.cs, HelpandOptions.cs)
    public class AnimatedSelectionItem : SelectionItem
    {
        public AnimatedSelectionItem(string i_sAnimPath, int i_a, int i_b, int i_c) { }
        public bool StayOnAnim { get; set; }
        public Syriren.Engine.Graphics.Animations.AnimatedObject2d Animator { get { return null; } }
    }
    /// VARIANT (HelpandOptions.cs: (int)MenuTextControl.FONT_TYPE.FONT_DELUXE)
    public class MenuTextControl { public enum FONT_TYPE { FONT_DELUXE } }
}
