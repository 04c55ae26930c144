using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.DialogSystem
{
    public class Dialog
    {
        public delegate void DialogChoiceCallback(int i_choiceSelected);
        public Vector2 Offset { get; set; }
        public bool IsPlaying { get { return false; } }
        public bool WillHaveMoreToAdd { get; set; }
        public bool CenterText { get; set; }
        public Color TextColor { get; set; }
        public bool ClearOnDone { get; set; }
        public bool Silent { get; set; }
        public float AutoAdvanceTimer { get; set; }
        public Vector2 DropShadowOffset { get; set; }
        public void Init(string i_sBox, Vector2 i_vPos, Vector2 i_vSize, Vector2 i_vTextOffset, Vector2 i_vLineOffset, string i_sArrow, Vector2 i_vArrowPos) { }
        public void Tick(GameTime i_gameTime) { }
        public void Uninit() { }
        public void Render() { }
        public void Stop() { }
        public void Play(string i_sText, Syriren.Engine.Controller.BaseController i_controller) { }
        public void Play(string i_sText, Syriren.Engine.Controller.BaseController i_controller, List<string> i_choices, DialogChoiceCallback i_callback) { }
    }
}
