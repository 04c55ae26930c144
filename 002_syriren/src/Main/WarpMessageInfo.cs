/*
 * Message extra info that carries one 2D game object.
 */
using Syriren.Engine.Messaging;

namespace Syriren
{
    public class WarpMessageInfo : MessageExtraInfo
    {
        public Syriren.Engine.GameObject2d m_object;
    }
}
