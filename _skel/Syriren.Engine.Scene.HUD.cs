using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Scene.HUD
{
    /// [TypeConverter(typeof(HUDTypeConverter))] on Scene2d.HUDType
    public class HUDTypeConverter : global::System.ComponentModel.TypeConverter { }
}
