using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Scene;

namespace Syriren.Engine
{
    /// <summary>
    /// Root of every scene object. Objects are made by the content readers (templates and scenes) and
    /// configured through their properties (InitProperties), then driven by the GameObjectLayer:
    /// Init, Load, Reset, Tick/PostTick, Render, Uninit.
    /// </summary>
    public class GameObject2d : SyrirenObject
    {
        private const BindingFlags GAMEOBJECT2D_PROPERTY_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private const int GAMEOBJECT2D_CLASS_PRIORITY_WEIGHT = 16;
        /// <summary>
        /// inside = (class * 16 + instance) / 256. For example, class 3 with instance 5 gives
        /// 53/256 ≈ 0.21. Results outside 0..1 are clamped, so very high or negative priorities
        /// tie.
        /// </summary>
        private const float GAMEOBJECT2D_PRIORITY_STEPS = 256f;

        private string m_sName = "";
        private string m_sFilename = "";
        private string m_sObjectType = "";
        private string m_sClassName = "";

        private Vector3 m_vPosition = Vector3.Zero;
        private bool m_bActive = true;
        private bool m_bHorizontalFlipped = false;
        private bool m_bInitialized = false;
        private bool m_bMarkForRemove = false;
        private bool m_bDirty = false;

        private int m_iClassPriority = 0;
        private int m_iInstancePriority = 0;

        private List<GameObject2d> m_children = new List<GameObject2d>();
        private GameObject2d m_link = null;
        private Vector3 m_vLinkPosition = Vector3.Zero;

        public GameObject2d()
        {
        }

        #region Identity
        public string Name
        {
            get { return m_sName; }
            set { m_sName = value ?? ""; }
        }

        /// <summary>
        /// Asset path of the template the object was made from ("" for objects made from a class name).
        /// </summary>
        public string Filename
        {
            get { return m_sFilename; }
            set { m_sFilename = value ?? ""; }
        }

        public string ObjectType
        {
            get { return m_sObjectType; }
            set { m_sObjectType = value ?? ""; }
        }

        public string ClassName
        {
            get { return m_sClassName; }
            set { m_sClassName = value ?? ""; }
        }
        #endregion

        #region Transform
        /// <summary>
        /// World position in pixels; Z is the height above the ground (drawn at Y - Z).
        /// </summary>
        public virtual Vector3 Position
        {
            get { return m_vPosition; }
            set
            {
                // Dirty is set only on a real change, so writing the same position moves no
                // children.
                if (m_vPosition != value)
                {
                    m_vPosition = value;
                    m_bDirty = true;
                }
            }
        }

        /// <summary>
        /// X and Y of Position; setting it goes through the virtual Position setter and keeps Z.
        /// </summary>
        public Vector2 Position2D
        {
            get
            {
                Vector3 position = Position;
                return new Vector2(position.X, position.Y);
            }
            set
            {
                Position = new Vector3(value.X, value.Y, Position.Z);
            }
        }
        #endregion

        #region Flags
        public virtual bool Active
        {
            get { return m_bActive; }
            set { m_bActive = value; }
        }

        public virtual bool HorizontalFlipped
        {
            get { return m_bHorizontalFlipped; }
            set { m_bHorizontalFlipped = value; }
        }

        public virtual bool FacingRight
        {
            get { return !HorizontalFlipped; }
        }

        /// <summary>
        /// Set by Init, cleared by Uninit (the layer initializes objects added while it runs).
        /// </summary>
        public bool Initialized
        {
            get { return m_bInitialized; }
        }

        /// <summary>
        /// The GameObjectLayer removes and uninitializes the object at its next PostTick.
        /// </summary>
        public bool MarkForRemove
        {
            get { return m_bMarkForRemove; }
            set { m_bMarkForRemove = value; }
        }

        /// <summary>
        /// Selected in the level editor: never in the game.
        /// </summary>
        public bool Selected
        {
            get { return false; }
        }

        /// <summary>
        /// The position changed since the objects linked to this one were last moved along.
        /// </summary>
        public bool Dirty
        {
            get { return m_bDirty; }
        }
        #endregion

        #region Priority
        public virtual PrioritySettings.Priority ObjectPriority
        {
            get { return PrioritySettings.Priority.Default; }
        }

        /// <summary>
        /// Drawing order inside the ObjectPriority band: higher is drawn in front.
        /// </summary>
        public int ClassPriority
        {
            get { return m_iClassPriority; }
            set { m_iClassPriority = value; }
        }

        /// <summary>
        /// Finer drawing order among objects of the same ClassPriority: higher is drawn in front.
        /// </summary>
        public int InstancePriority
        {
            get { return m_iInstancePriority; }
            set { m_iInstancePriority = value; }
        }

        /// <summary>
        /// Sprite depth for a BackToFront batch (0 front, 1 back): the band of ObjectPriority, then
        /// ClassPriority and InstancePriority inside the band.
        /// </summary>
        public float GetRenderPriority()
        {
            int priority = (int)ObjectPriority;
            float band = 0f;
            // An ObjectPriority outside the table falls back to band 0.
            if (priority >= 0 && priority < PrioritySettings.RENDER_PRIORITY.Length)
            {
                band = PrioritySettings.RENDER_PRIORITY[priority];
            }

            float inside = (m_iClassPriority * GAMEOBJECT2D_CLASS_PRIORITY_WEIGHT + m_iInstancePriority) / GAMEOBJECT2D_PRIORITY_STEPS;
            inside = MathHelper.Clamp(inside, 0f, 1f);

            // A higher inside gives a smaller depth, so the object is drawn further in front. The
            // 0.99 keeps the depth short of band + RENDER_PRIORITY_RANGE.
            return band + PrioritySettings.RENDER_PRIORITY_RANGE * (1f - inside) * 0.99f;
        }
        #endregion

        #region Links
        /// <summary>
        /// Objects linked to this one (they follow it: see Link, UpdateLink).
        /// </summary>
        public List<GameObject2d> Child
        {
            get { return m_children; }
        }

        /// <summary>
        /// The object this one is carried by: when the link moves, this object moves by the same amount.
        /// </summary>
        public GameObject2d Link
        {
            get { return m_link; }
            set
            {
                // Re-linking to the same object keeps the stored link position, so a move already
                // under way is not lost.
                if (m_link == value)
                {
                    return;
                }

                if (m_link != null)
                {
                    m_link.Child.Remove(this);
                }

                m_link = value;

                if (m_link != null)
                {
                    // The check keeps an object from being listed twice as a child.
                    if (!m_link.Child.Contains(this))
                    {
                        m_link.Child.Add(this);
                    }
                    // The link's position now becomes the reference. Only moves made after linking
                    // are carried over.
                    m_vLinkPosition = m_link.Position;
                }
            }
        }

        /// <summary>
        /// Called on the children of a moved object: follows the link's move. Returns Dirty, i.e. whether
        /// this object's own children have to follow in turn.
        /// </summary>
        public virtual bool UpdateLink()
        {
            if (m_link != null)
            {
                Vector3 linkPosition = m_link.Position;
                Vector3 delta = linkPosition - m_vLinkPosition;
                m_vLinkPosition = linkPosition;

                if (delta != Vector3.Zero)
                {
                    // Moving through the Position setter marks this object Dirty, so its own
                    // children follow on the next pass.
                    Position = Position + delta;
                }
            }
            // Dirty may also come from this object's own move earlier in the frame, not only from
            // following.
            return Dirty;
        }

        /// <summary>
        /// If this object moved, moves its children along. Returns true when one of them moved in turn,
        /// so that the caller runs another pass.
        /// </summary>
        public bool UpdateChildLink()
        {
            if (!m_bDirty)
            {
                return false;
            }
            m_bDirty = false;

            bool bChildMoved = false;
            // a child may unlink itself while following
            GameObject2d[] children = m_children.ToArray();
            for (int i = 0; i < children.Length; ++i)
            {
                if (children[i].UpdateLink())
                {
                    bChildMoved = true;
                }
            }
            return bChildMoved;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Sets properties by name (public or not) from template or scene data, in list order,
        /// converting the stored value to the property type where they differ.
        /// </summary>
        public void InitProperties(List<PropertyData> i_properties)
        {
            if (i_properties == null)
            {
                return;
            }

            Type type = GetType();
            foreach (PropertyData data in i_properties)
            {
                // The most derived type is searched first, then its bases. Non-public setters
                // count, and names are case-sensitive. A missing property or a failed conversion
                // is logged and skipped; the remaining entries still apply.
                PropertyInfo property = FindSettableProperty(type, data.Name);
                if (property == null)
                {
                    Console.Error.WriteLine("GameObject2d: " + type.FullName + " has no settable property '" + data.Name + "'");
                    continue;
                }

                object value;
                if (!ConvertPropertyValue(data.PropertyValue, property.PropertyType, out value))
                {
                    Console.Error.WriteLine("GameObject2d: cannot set " + type.FullName + "." + data.Name + " (" + property.PropertyType.Name + ") from " + (data.PropertyValue == null ? "null" : data.PropertyValue.GetType().Name));
                    continue;
                }

                // A later entry with the same name overrides an earlier one.
                property.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// The current values of the properties marked [GameObjectAttributes] with a scope in i_scope.
        /// </summary>
        public List<PropertyData> GetProperties(GameObjectAttributes.PropertyScope i_scope)
        {
            List<PropertyData> properties = new List<PropertyData>();
            List<string> names = new List<string>();

            // Walks from the most derived type down to, but not including, SyrirenObject. The
            // names list keeps only the most derived declaration of a redeclared property.
            for (Type type = GetType(); type != null && type != typeof(SyrirenObject); type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(GAMEOBJECT2D_PROPERTY_FLAGS | BindingFlags.DeclaredOnly))
                {
                    if (names.Contains(property.Name) || !property.CanRead || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    GameObjectAttributes attribute = (GameObjectAttributes)Attribute.GetCustomAttribute(property, typeof(GameObjectAttributes), true);
                    // A property qualifies if its scope shares any flag with i_scope.
                    if (attribute == null || (attribute.Scope & i_scope) == 0)
                    {
                        continue;
                    }

                    names.Add(property.Name);
                    properties.Add(new PropertyData(property.Name, property.GetValue(this, null)));
                }
            }

            return properties;
        }

        private static PropertyInfo FindSettableProperty(Type i_type, string i_sName)
        {
            for (Type type = i_type; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(i_sName, GAMEOBJECT2D_PROPERTY_FLAGS | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private static bool ConvertPropertyValue(object i_value, Type i_targetType, out object o_value)
        {
            o_value = null;

            if (i_value == null)
            {
                // Null is accepted only for reference types. A Nullable<T> property is a value
                // type here, so null is rejected for it too.
                return !i_targetType.IsValueType;
            }

            if (i_targetType.IsInstanceOfType(i_value))
            {
                o_value = i_value;
                return true;
            }

            if (i_targetType.IsEnum)
            {
                if (i_value is string)
                {
                    // Parsing ignores case; an unknown name returns false.
                    return Enum.TryParse(i_targetType, (string)i_value, true, out o_value);
                }
                else
                {
                    // Numbers map to the enum by value. Enum.ToObject also accepts values that
                    // match no member.
                    o_value = Enum.ToObject(i_targetType, Convert.ToInt64(i_value));
                }
                return true;
            }

            if (i_targetType == typeof(string))
            {
                o_value = i_value.ToString();
                return true;
            }

            if (i_targetType == typeof(GameObjectLink) && i_value is string)
            {
                GameObjectLink link = new GameObjectLink();
                link.Name = (string)i_value;
                o_value = link;
                return true;
            }

            if (i_targetType == typeof(Vector3) && i_value is Vector2)
            {
                Vector2 v = (Vector2)i_value;
                o_value = new Vector3(v.X, v.Y, 0f);
                return true;
            }

            if (i_targetType == typeof(Vector2) && i_value is Vector3)
            {
                Vector3 v = (Vector3)i_value;
                o_value = new Vector2(v.X, v.Y);
                return true;
            }

            if (i_targetType == typeof(Point) && i_value is Vector2)
            {
                Vector2 v = (Vector2)i_value;
                // The cast truncates toward zero. For example, (2.7, -1.5) becomes (2, -1).
                o_value = new Point((int)v.X, (int)v.Y);
                return true;
            }

            if (i_targetType == typeof(Vector2) && i_value is Point)
            {
                Point p = (Point)i_value;
                o_value = new Vector2(p.X, p.Y);
                return true;
            }

            if (i_value is IConvertible && typeof(IConvertible).IsAssignableFrom(i_targetType))
            {
                try
                {
                    // The invariant culture makes "1.5" parse the same under any locale. A failed
                    // conversion returns false instead of throwing.
                    o_value = Convert.ChangeType(i_value, i_targetType, global::System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }
        #endregion

        #region Lifecycle
        public virtual void Init()
        {
            m_bInitialized = true;
        }

        public virtual void Load()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void Uninit()
        {
            m_bInitialized = false;
            // Dropping the link removes this object from its carrier's child list.
            Link = null;
            UnlinkMessages();
        }

        public virtual void Tick(GameTime i_gameTime)
        {
        }

        public virtual void PostTick()
        {
        }

        public virtual void RegainFocus()
        {
        }

        public virtual void LoseFocus()
        {
        }

        public virtual void Render()
        {
        }

        public virtual void RenderDebug()
        {
        }

        public virtual void RenderEditor()
        {
        }
        #endregion

        #region Queries
        public virtual Rectangle GetSelectionZone()
        {
            return new Rectangle((int)Position.X, (int)Position.Y, 1, 1);
        }

        public virtual Rectangle GetVisibilityZone()
        {
            return new Rectangle((int)Position.X, (int)Position.Y, 1, 1);
        }

        /// <summary>
        /// True when the visibility zone is inside the part of the scene the camera shows.
        /// </summary>
        public bool IsVisibleOnScreen()
        {
            Scene2d scene = Scene2d.Active;
            if (scene == null || scene.GameCamera == null)
            {
                // With no active scene or camera, every object counts as visible.
                return true;
            }
            return GetVisibilityZone().Intersects(scene.GetScreenZone());
        }

        /// <summary>
        /// Icon the level editor shows for objects without a sprite.
        /// </summary>
        public virtual string GetEditorTexture()
        {
            return "";
        }

        public virtual List<AnimatedObject2dData.HitBox> GetActiveHitBoxes()
        {
            return new List<AnimatedObject2dData.HitBox>();
        }
        #endregion

        #region Physics
        public virtual void PostCollision(Fixture i_fixture, Contact i_contact)
        {
        }

        public virtual void PostPostCollision(Fixture i_fixture, Contact i_contact)
        {
        }
        #endregion
    }
}
