using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Save
{
    public class SaveBase
    {
        public virtual void Write(global::System.IO.BinaryWriter i_writer) { }
        public virtual void Read(global::System.IO.BinaryReader i_reader) { }
    }
    public class SaveSystemBase
    {
        public static SaveSystemBase Singleton { get { return null; } }
        public bool Ready { get { return false; } }
        public bool PlayerWontSave { get; set; }
        public void Init(string i_sCompany, string i_sGame, string i_sFile) { }
        public void Tick() { }
        public bool LoadedSave(PlayerIndex i_player) { return false; }
        public void RequestLoad(SaveBase i_save, PlayerIndex i_player) { }
        public void RequestSave(SaveBase i_save, PlayerIndex i_player) { }
    }
}
