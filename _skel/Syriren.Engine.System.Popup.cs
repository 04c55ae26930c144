using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.System.Popup
{
    public enum PopupType { YesNo, YES_NO = YesNo /* VARIANT */ }
    public delegate void PopupChoiceCallback(bool i_bYes);
    public class Popup
    {
        public int FontType { get; set; }
        public Syriren.Engine.Controller.BaseController MainController { get; set; }
        public void Show(string i_sText, PopupType i_type, PopupChoiceCallback i_callback) { }
        public void Show(string i_sText, PopupType i_type, PopupChoiceCallback i_callback, Vector2 i_vPos) { }
    }
}
