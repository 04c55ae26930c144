namespace Syriren.Engine.Messaging
{
    /// <summary>
    /// Payload of a message (SyrirenObject.SendMessage / SendMessageAll); messages that carry data
    /// derive from it.
    /// </summary>
    public class MessageExtraInfo
    {
    }
}
