using System.Collections.Generic;
using Syriren.Engine.Messaging;
using Syriren.Engine.Scene;

namespace Syriren.Engine
{
    /// <summary>
    /// Base of everything that sends or receives engine messages (scene objects and HUDs).
    /// A listener registers for a message id with LinkMessage; SendMessageAll delivers to the listeners
    /// of that id registered in the same scene (a scene pushed over another one does not hear the one
    /// below). A listener stops receiving when it is unlinked (GameObject2d.Uninit) or when its scene is
    /// closed by the ContextManager.
    /// </summary>
    public class SyrirenObject
    {
        private class MessageLink
        {
            public object m_scope;
            public int m_messageType;
            public SyrirenObject m_listener;
        }

        private static readonly object ms_noSceneScope = new object();
        private static List<MessageLink> ms_messageLinks = new List<MessageLink>();

        public virtual void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
        }

        /// <summary>
        /// Registers this object as a listener of i_messageType in the active scene.
        /// </summary>
        public void LinkMessage(int i_messageType)
        {
            object scope = CurrentScope();
            foreach (MessageLink link in ms_messageLinks)
            {
                if (link.m_listener == this && link.m_messageType == i_messageType && link.m_scope == scope)
                {
                    return;
                }
            }

            MessageLink newLink = new MessageLink();
            newLink.m_scope = scope;
            newLink.m_messageType = i_messageType;
            newLink.m_listener = this;
            ms_messageLinks.Add(newLink);
        }

        /// <summary>
        /// Stops this object from receiving any message sent with SendMessageAll.
        /// </summary>
        public void UnlinkMessages()
        {
            ms_messageLinks.RemoveAll(delegate(MessageLink i_link) { return i_link.m_listener == this; });
        }

        public void SendMessage(SyrirenObject i_receiver, int i_messageType, MessageExtraInfo i_param)
        {
            if (i_receiver != null)
            {
                i_receiver.ProcessMessage(this, i_messageType, i_param);
            }
        }

        /// <summary>
        /// Delivers the message to every other listener of i_messageType in the active scene (the paddle
        /// sends HideBalls when its child beam starts, and listens to it to stop other states).
        /// </summary>
        public void SendMessageAll(int i_messageType, MessageExtraInfo i_param)
        {
            object scope = CurrentScope();

            // listeners may link, unlink or send while processing: deliver to a snapshot
            List<MessageLink> receivers = ms_messageLinks.FindAll(delegate(MessageLink i_link)
            {
                return i_link.m_messageType == i_messageType && i_link.m_scope == scope;
            });

            foreach (MessageLink link in receivers)
            {
                if (link.m_listener != this && ms_messageLinks.Contains(link))
                {
                    link.m_listener.ProcessMessage(this, i_messageType, i_param);
                }
            }
        }

        /// <summary>
        /// Drops the listeners registered while i_scene was the active scene (the scene is closed).
        /// </summary>
        public static void UnlinkScene(Scene2d i_scene)
        {
            object scope = i_scene != null ? (object)i_scene : ms_noSceneScope;
            ms_messageLinks.RemoveAll(delegate(MessageLink i_link) { return i_link.m_scope == scope; });
        }

        /// <summary>
        /// Drops every listener (all scenes are closed).
        /// </summary>
        public static void UnlinkAll()
        {
            ms_messageLinks.Clear();
        }

        private static object CurrentScope()
        {
            Scene2d scene = Scene2d.Active;
            return scene != null ? (object)scene : ms_noSceneScope;
        }
    }
}
