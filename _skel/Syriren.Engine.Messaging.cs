using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Messaging
{
    public class MessageExtraInfo { }

    /// VARIANT message-id containers (all = "message type id", int)

    /// VARIANT messaging API (Inventory.cs): MessageSystem.Singleton().SendMessage(null, (uint)MessageIDs.AMULETS_USED, null)
}
