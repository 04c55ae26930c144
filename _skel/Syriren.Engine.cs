using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine
{
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Dynamics.Contacts;
    using Syriren.Engine.Messaging;
    using Syriren.Engine.Graphics.Animations;

    /// base of everything that can send/receive engine messages (GameObject2d, GameHUD)
    public class SyrirenObject
    {
        public virtual void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param) { }
        public void LinkMessage(int i_messageType) { }
        public void SendMessage(SyrirenObject i_receiver, int i_messageType, MessageExtraInfo i_param) { }
        public void SendMessageAll(int i_messageType, MessageExtraInfo i_param) { }
    }

    public class GameObject2d : SyrirenObject
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        public string ObjectType { get; set; }
        public string ClassName { get; set; }
        public virtual Vector3 Position { get; set; }
        public Vector2 Position2D { get; set; }
        public virtual bool Active { get; set; }
        public virtual bool FacingRight { get { return true; } }
        public virtual bool HorizontalFlipped { get; set; }
        public bool Initialized { get { return false; } }
        public bool MarkForRemove { get; set; }
        public bool Selected { get { return false; } }
        public bool Dirty { get { return false; } }
        public List<GameObject2d> Child { get { return null; } }
        public GameObject2d Link { get; set; }
        public virtual PrioritySettings.Priority ObjectPriority { get { return PrioritySettings.Priority.Default; } }
        public int ClassPriority { get; set; }
        public int InstancePriority { get; set; }

        public void InitProperties(List<PropertyData> i_properties) { }
        public List<PropertyData> GetProperties(GameObjectAttributes.PropertyScope i_scope) { return null; }

        public virtual void Init() { }
        public virtual void Load() { }
        public virtual void Tick(GameTime i_gameTime) { }
        public virtual void PostTick() { }
        public virtual void Uninit() { }
        public virtual void Reset() { }
        public virtual void RegainFocus() { }
        public virtual void LoseFocus() { }
        public virtual void Render() { }
        public virtual void RenderDebug() { }
        public virtual void RenderEditor() { }
        public virtual Rectangle GetSelectionZone() { return Rectangle.Empty; }
        public virtual Rectangle GetVisibilityZone() { return Rectangle.Empty; }
        public virtual string GetEditorTexture() { return ""; }
        public virtual bool UpdateLink() { return false; }
        public bool UpdateChildLink() { return false; }
        public float GetRenderPriority() { return 0f; }
        public bool IsVisibleOnScreen() { return false; }

        public virtual void PostCollision(Fixture i_fixture, Contact i_contact) { }
        public virtual void PostPostCollision(Fixture i_fixture, Contact i_contact) { }
        public virtual List<AnimatedObject2dData.HitBox> GetActiveHitBoxes() { return null; }
    }

    /// editor/serialisation attribute put on GameObject2d properties
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class GameObjectAttributes : Attribute
    {
        [Flags]
        public enum PropertyScope
        {
            PS_Class = 1,
            PS_Instance = 2,
            Editor = 4,            // Pickup.cs: Editor | SaveFile
            SaveFile = 8,
            // VARIANT spellings (class scope)
            CLASS = PS_Class, Class = PS_Class, ClassBased = PS_Class, CLASS_ONLY = PS_Class, TEMPLATE = PS_Class, GLOBAL = PS_Class, ObjectProperty = PS_Class,
            // VARIANT spellings (instance scope)
            INSTANCE = PS_Instance, Instance = PS_Instance, INSTANCE_ONLY = PS_Instance, InstanceBased = PS_Instance, OBJECT_SPECIFIC = PS_Instance,
        }
        public GameObjectAttributes(PropertyScope i_scope) { }
    }

    /// [EnumType(typeof(X))] - tells the editor which enum an int property holds
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumTypeAttribute : Attribute
    {
        public EnumTypeAttribute(Type i_enumType) { }
    }

    /// [TypeConverter(typeof(EnumTypeConverter))]
    public class EnumTypeConverter : global::System.ComponentModel.TypeConverter { }

    /// link to another GameObject2d by name (editor property)
    public class GameObjectLink
    {
        public string Name { get; set; }
        public GameObject2d GetLink() { return null; }
    }

    /// VARIANT: EvilGuard.cs `m_helpFX.ClassPriority = GameObjectClassPriority.HINT;` (no cast -> int constant)
    public static class GameObjectClassPriority { public const int HINT = 0; }

    /// VARIANT of Syriren.Game.Actor.TileActor (VillageDoor.cs: TileActor2d.DIRECTION.UP)
    public class TileActor2d
    {
        public enum DIRECTION { UP, DOWN, LEFT, RIGHT }
    }

}
