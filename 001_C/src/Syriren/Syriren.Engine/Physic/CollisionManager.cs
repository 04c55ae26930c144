/*
 * Builds and steps a physics world. Init creates a fresh world and turns the active scene's
 * collision tile layer into static boxes, one for each horizontal run of solid tiles; actors then
 * add their own bodies and joints to the same world. Tick steps the world by the frame's elapsed
 * seconds and passes collisions, in two passes, to the game objects stored as body user data.
 * Uninit drops the world, after which Tick and RenderDebug do nothing. RenderDebug outlines each
 * enabled body's circles and polygon bounds through the Renderer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Syriren.Engine.Graphics;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Scene;

namespace Syriren.Engine.Physic
{
    /// <summary>
    /// The scene's physics world: static bodies for the collision tiles, the bodies and joints the
    /// actors add, and the collision callbacks of the game objects after each step.
    /// </summary>
    public class CollisionManager
    {
        /// <summary>
        /// Null before Init and after Uninit; AddBody and AddJoint need it set.
        /// </summary>
        private World m_world;
        /// <summary>
        /// True only while Tick steps the world and runs the collision callbacks.
        /// </summary>
        private bool m_bLocked;
        /// <summary>
        /// Static bodies built from the tile layer; cleared by both Init and Uninit.
        /// </summary>
        private List<Body> m_levelBodies = new List<Body>();

        public bool Locked
        {
            get { return m_bLocked; }
        }

        public World CollisionWorld
        {
            get { return m_world; }
        }

        public void Init()
        {
            m_world = new World();
            m_levelBodies.Clear();

            Playfield l_playfield = Scene2d.Active != null ? Scene2d.Active.Playfield : null;
            TileLayer l_layer = l_playfield != null ? l_playfield.CollisionLayer : null;
            // With no active scene, playfield, collision layer or tile map, the new world has no
            // level bodies.
            if (l_layer == null || l_layer.TileMap == null)
            {
                return;
            }

            // one static box per horizontal run of solid tiles
            int l_iWidth = (int)l_layer.Size.X;
            int l_iHeight = (int)l_layer.Size.Y;
            // One tile is TileScale world units wide and high, so tile x spans x*scale to
            // (x+1)*scale.
            float l_fScale = l_layer.TileScale;
            for (int y = 0; y < l_iHeight; ++y)
            {
                int x = 0;
                while (x < l_iWidth)
                {
                    if (!IsSolid(l_layer, x, y))
                    {
                        ++x;
                        continue;
                    }
                    int l_iStart = x;
                    // Extends the run to the first empty tile or the row end, leaving x past the
                    // run for the outer loop.
                    while (x < l_iWidth && IsSolid(l_layer, x, y))
                    {
                        ++x;
                    }
                    // Example: a run from tile 2 of length 3 on row 1 with scale 16 gives half
                    // width 24 and centre (2*16+24, 1.5*16) = (56, 24).
                    float l_fHalfWidth = (x - l_iStart) * l_fScale * 0.5f;
                    Vector2 l_vCenter = new Vector2(l_iStart * l_fScale + l_fHalfWidth, (y + 0.5f) * l_fScale);
                    Body l_body = m_world.CreateBody(l_vCenter, BodyType.Static, null);
                    PolygonShape l_shape = new PolygonShape(1f);
                    // Half extents are half the run width and half a tile, centred on the body.
                    l_shape.SetAsBox(l_fHalfWidth, l_fScale * 0.5f, Vector2.Zero, 0f);
                    l_body.CreateFixture(l_shape, null);
                    m_levelBodies.Add(l_body);
                }
            }
        }

        private static bool IsSolid(TileLayer i_layer, int i_x, int i_y)
        {
            Tile l_tile = i_layer.TileMap[i_x][i_y];
            // Empty cells are stored with tile id 0 (file ids below 0), so any positive id is
            // solid.
            return l_tile != null && l_tile.tileId > 0;
        }

        public void Tick(GameTime i_gameTime)
        {
            if (m_world == null)
            {
                return;
            }

            m_bLocked = true;
            m_world.Step((float)i_gameTime.ElapsedGameTime.TotalSeconds);

            // Snapshot of the contacts, so both passes see the same set even if callbacks change
            // the world.
            List<Contact> l_contacts = new List<Contact>(m_world.ContactList);
            foreach (Contact l_contact in l_contacts)
            {
                if (l_contact.Enabled)
                {
                    // Each side gets the other side's fixture; bodies whose user data is not a
                    // GameObject2d are skipped.
                    GetObject(l_contact.FixtureA)?.PostCollision(l_contact.FixtureB, l_contact);
                    GetObject(l_contact.FixtureB)?.PostCollision(l_contact.FixtureA, l_contact);
                }
            }
            // Every enabled contact gets PostCollision on both sides before any PostPostCollision
            // runs.
            foreach (Contact l_contact in l_contacts)
            {
                if (l_contact.Enabled)
                {
                    GetObject(l_contact.FixtureA)?.PostPostCollision(l_contact.FixtureB, l_contact);
                    GetObject(l_contact.FixtureB)?.PostPostCollision(l_contact.FixtureA, l_contact);
                }
            }
            m_bLocked = false;
        }

        private static GameObject2d GetObject(Fixture i_fixture)
        {
            return i_fixture.Body.UserData as GameObject2d;
        }

        public void Uninit()
        {
            m_world = null;
            m_levelBodies.Clear();
        }

        public void RenderDebug()
        {
            if (m_world == null)
            {
                return;
            }

            Renderer l_renderer = Renderer.Singleton;
            foreach (Body l_body in m_world.BodyList)
            {
                if (!l_body.Enabled)
                {
                    continue;
                }
                foreach (Fixture l_fixture in l_body.FixtureList)
                {
                    // Static bodies, such as the level tiles, show green; all others yellow.
                    Color l_color = l_body.BodyType == BodyType.Static ? Color.Green : Color.Yellow;
                    if (l_fixture.Shape is CircleShape)
                    {
                        l_renderer.DrawCircle(l_body.Position, ((CircleShape)l_fixture.Shape).Radius, l_color);
                    }
                    else if (l_fixture.Shape is PolygonShape)
                    {
                        Rectangle l_bounds = GetBounds(l_body.Position, ((PolygonShape)l_fixture.Shape).Vertices);
                        l_renderer.DrawRectangle(l_bounds, l_color);
                    }
                }
            }
        }

        /// <summary>
        /// Axis-aligned bounds of the shape's vertices moved by the body position; body rotation is
        /// not applied. Example: vertices at ±24, ±8 with the body at (56, 24) give Rectangle(32,
        /// 16, 48, 16).
        /// </summary>
        private static Rectangle GetBounds(Vector2 i_vPosition, List<Vector2> i_vertices)
        {
            Vector2 l_vMin = new Vector2(float.MaxValue);
            Vector2 l_vMax = new Vector2(float.MinValue);
            foreach (Vector2 l_vVertex in i_vertices)
            {
                l_vMin = Vector2.Min(l_vMin, l_vVertex);
                l_vMax = Vector2.Max(l_vMax, l_vVertex);
            }
            return new Rectangle((int)(i_vPosition.X + l_vMin.X), (int)(i_vPosition.Y + l_vMin.Y), (int)(l_vMax.X - l_vMin.X), (int)(l_vMax.Y - l_vMin.Y));
        }

        public Body AddBody(Vector2 i_vPosition, BodyType i_type, object i_userData)
        {
            return m_world.CreateBody(i_vPosition, i_type, i_userData);
        }

        public void DestroyBody(Body i_body)
        {
            // A null world or body is ignored, so destroying a body after Uninit does nothing.
            if (m_world != null && i_body != null)
            {
                m_world.RemoveBody(i_body);
            }
        }

        public void AddJoint(Joint i_joint)
        {
            m_world.AddJoint(i_joint);
        }

        public void RemoveJoint(Joint i_joint)
        {
            // After Uninit the world is gone and the call does nothing.
            if (m_world != null)
            {
                m_world.RemoveJoint(i_joint);
            }
        }
    }
}
