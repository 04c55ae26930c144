using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Game.Menu
{
    // NOTE: Syriren.Game.Menu.LogoScreen (a Context) is also missing but only referenced by name in a string
    //       (Game/Syriren.cs: SwitchToContext("Syriren.Game.Menu.LogoScreen")), so it is not declared here.
    public enum AnimDefinitions { BEGIN, IDLE, END }                                  // MainMenu.cs (VARIANT animation ids)
    public enum Animations { Flip, Idle, Unflip, RazerFlip, RazerUnflip }             // HelpandOptions.cs (VARIANT animation ids)
    /// MainMenu.cs: typeof(LeaderboardMenu).AssemblyQualifiedName -> a menu context
    public class LeaderboardMenu : MenuBase { public LeaderboardMenu() : base(0, "") { } }

    /// the second half of `partial class Inventory` is missing
    public partial class Inventory
    {
        private void AddCharmInfo(Syriren.Game.Shop.ShopItems.ItemType i_item) { }
    }
}
