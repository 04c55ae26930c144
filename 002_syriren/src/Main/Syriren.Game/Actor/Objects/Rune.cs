using System.ComponentModel;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;
using Syriren.Engine;
using Syriren.Engine.Audio;
using Syriren.Engine.Scene;

namespace Syriren.Game.Actor.Objects
{
    /// <summary>
    /// A rune of the sacred place, of one of the sacred children's colours. Balls roll over it (it does
    /// not count as an obstacle when placing a ball) and light it up.
    /// Animations: 0 dark, 1 lit; texture n of the animation set is the rune of colour n.
    /// </summary>
    public class Rune : Actor2d
    {
        /// <summary>The sacred children's colours, in the order of the save's arrays and the amulets.</summary>
        public enum Colors
        {
            /// <summary>
            /// The values also index the animation textures; Count is the number of colours, not a
            /// colour.
            /// </summary>
            Blue = 0,
            Green,
            Red,
            Yellow,
            Count
        }

        private const int RUNE_ANIM_DARK = 0;
        private const int RUNE_ANIM_LIT = 1;
        private const int RUNE_SFX_ACTIVATE = (int)SoundIDs.RuneActivate;

        private Colors m_color = Colors.Blue;
        private bool m_bLit = false;

        public Rune()
            : base()
        {
        }

        [TypeConverter(typeof(EnumTypeConverter)), EnumType(typeof(Colors))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [Category("Instance")]
        [Description("Colour of the rune")]
        public int Color
        {
            get { return (int)m_color; }
            set { m_color = (Colors)value; }
        }

        public override void Reset()
        {
            base.Reset();

            m_bLit = false;
            Animator.CurrentAnimation = RUNE_ANIM_DARK;
            // Texture n of the animation set is the rune of colour n, so the colour has to be set
            // before Reset.
            Animator.CurrentAnimationTexture = (int)m_color;
        }

        public override void CreateBody()
        {
            m_body = Scene2d.Active.CollisionManager.AddBody(Position2D, BodyType.Static, this);

            float halfWidth = CollisionBox.Width * 0.5f;
            float halfHeight = CollisionBox.Height * 0.5f;

            PolygonShape shape = new PolygonShape(1.0f);
            // CollisionBox X and Y are the box's corner relative to the position. Width 16 at X =
            // -8 gives a box centred on the position.
            shape.SetAsBox(halfWidth, halfHeight, new Vector2(CollisionBox.X + halfWidth, CollisionBox.Y + halfHeight), 0.0f);

            Fixture fixture = m_body.CreateFixture(shape, this);
            fixture.Friction = 0.0f;
            fixture.Restitution = 0.0f;
            fixture.CollisionCategories = CollisionCategory.Target;
            // Only round balls light the rune; nothing else collides with it.
            fixture.CollidesWith = CollisionCategory.BallRound;
            fixture.OnCollision += OnCollision;
        }

        private bool OnCollision(Fixture i_fixtureA, Fixture i_fixtureB, Contact i_contact)
        {
            // Lights once per Reset, so the sound plays once however often balls roll over.
            if (!m_bLit)
            {
                m_bLit = true;
                Animator.CurrentAnimation = RUNE_ANIM_LIT;
                AudioManager.Singleton.PlaySound(RUNE_SFX_ACTIVATE);
            }

            // the ball rolls over it
            return false;
        }
    }
}
