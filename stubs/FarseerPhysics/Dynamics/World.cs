// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// The physics world: bodies in pixel units, no gravity. Step(dt) moves the bodies in sub-steps short
// enough that nothing tunnels, finds the touching fixture pairs, runs their OnCollision handlers when
// a contact begins, bounces and separates the bodies, and enforces the joints. ContactList then holds
// the contacts touched during that step, for the caller's after-step callbacks.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
    public class World
    {
        private struct Proxy
        {
            public Fixture Fixture;
            public AABB Bounds;
        }

        private readonly List<Body> m_bodies = new List<Body>();
        private readonly List<Joint> m_joints = new List<Joint>();
        private readonly List<Contact> m_contacts = new List<Contact>();

        // Contacts of the current step by fixture pair, and the pairs still touching (and not vetoed)
        // at the end of the previous step: those continue without calling OnCollision again.
        private readonly Dictionary<long, Contact> m_stepPairs = new Dictionary<long, Contact>();
        private readonly HashSet<long> m_touching = new HashSet<long>();

        private readonly List<Proxy> m_proxies = new List<Proxy>();
        private readonly List<(Fixture, Fixture)> m_candidates = new List<(Fixture, Fixture)>();
        private readonly List<(Fixture, Fixture)> m_deferred = new List<(Fixture, Fixture)>();

        public List<Body> BodyList
        {
            get { return m_bodies; }
        }

        /// <summary>The contacts touched during the last Step, each once, in the order they began.
        /// A contact vetoed by an OnCollision handler is here with Enabled false.</summary>
        public List<Contact> ContactList
        {
            get { return m_contacts; }
        }

        public Body CreateBody(Vector2 position, BodyType bodyType, object userData)
        {
            Body body = new Body(this, position, bodyType, userData);
            m_bodies.Add(body);
            return body;
        }

        /// <summary>Takes the body out of the world (safe from inside a callback).</summary>
        public void RemoveBody(Body body)
        {
            if (body != null && body.World == this)
            {
                body.World = null;
                m_bodies.Remove(body);
            }
        }

        public void AddJoint(Joint joint)
        {
            if (joint != null && !m_joints.Contains(joint))
            {
                m_joints.Add(joint);
            }
        }

        public void RemoveJoint(Joint joint)
        {
            m_joints.Remove(joint);
        }

        /// <summary>Advances the world by dt seconds.</summary>
        public void Step(float dt)
        {
            m_contacts.Clear();
            m_stepPairs.Clear();
            if (dt <= 0f)
            {
                return;
            }

            float farthest = 0f;
            foreach (Body body in m_bodies)
            {
                if (body.IsActive && body.BodyType != BodyType.Static)
                {
                    farthest = Math.Max(farthest, body.LinearVelocity.Length() * dt);
                }
            }
            int subSteps = (int)Math.Ceiling(farthest / Settings.MaxSubStepDistance);
            subSteps = Math.Clamp(subSteps, 1, Settings.MaxSubSteps);

            for (int i = 0; i < subSteps; ++i)
            {
                SubStep(dt / subSteps, i);
            }

            m_touching.Clear();
            foreach (Contact contact in m_contacts)
            {
                if (contact.Enabled && contact.LastTouch == subSteps - 1)
                {
                    m_touching.Add(PairKey(contact.FixtureA, contact.FixtureB));
                }
            }
            m_contacts.RemoveAll(c => c.FixtureA.Body.World != this || c.FixtureB.Body.World != this);
        }

        private void SubStep(float h, int index)
        {
            for (int i = 0; i < m_bodies.Count; ++i)
            {
                Body body = m_bodies[i];
                body.PreviousPosition = body.Position;
                if (body.IsActive && body.BodyType != BodyType.Static)
                {
                    body.Position += body.LinearVelocity * h;
                }
            }

            // Pairs that met face-first are resolved before those that met corner-first.
            FindCandidates();
            m_deferred.Clear();
            foreach ((Fixture a, Fixture b) in m_candidates)
            {
                Touch(a, b, index, true);
            }
            foreach ((Fixture a, Fixture b) in m_deferred)
            {
                Touch(a, b, index, false);
            }

            for (int i = 0; i < m_joints.Count; ++i)
            {
                m_joints[i].Enforce();
            }
        }

        /// <summary>Fixture pairs whose bounds overlap (within the slop), sorted and swept along x.</summary>
        private void FindCandidates()
        {
            float slop = Settings.ContactSlop;
            m_proxies.Clear();
            m_candidates.Clear();
            foreach (Body body in m_bodies)
            {
                if (body.IsActive)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        m_proxies.Add(new Proxy { Fixture = fixture, Bounds = fixture.GetBounds() });
                    }
                }
            }
            m_proxies.Sort((p, q) => p.Bounds.LowerBound.X.CompareTo(q.Bounds.LowerBound.X));

            for (int i = 0; i < m_proxies.Count; ++i)
            {
                Proxy p = m_proxies[i];
                for (int j = i + 1; j < m_proxies.Count && m_proxies[j].Bounds.LowerBound.X <= p.Bounds.UpperBound.X + slop; ++j)
                {
                    Proxy q = m_proxies[j];
                    Body bp = p.Fixture.Body;
                    Body bq = q.Fixture.Body;
                    if (bp == bq
                        || (bp.BodyType != BodyType.Dynamic && bq.BodyType != BodyType.Dynamic)
                        || p.Bounds.LowerBound.Y > q.Bounds.UpperBound.Y + slop
                        || q.Bounds.LowerBound.Y > p.Bounds.UpperBound.Y + slop
                        || !p.Fixture.ShouldCollide(q.Fixture))
                    {
                        continue;
                    }
                    // FixtureA is the less mobile fixture, then the older one: walls and bricks come
                    // before what hits them, and the ball comes after everything but another ball.
                    bool pFirst = Rank(bp) != Rank(bq) ? Rank(bp) < Rank(bq) : p.Fixture.Id < q.Fixture.Id;
                    m_candidates.Add(pFirst ? (p.Fixture, q.Fixture) : (q.Fixture, p.Fixture));
                }
            }
        }

        private static int Rank(Body body)
        {
            if (body.BodyType == BodyType.Dynamic)
            {
                return body.IsBullet ? 3 : 2;
            }
            return body.BodyType == BodyType.Kinematic ? 1 : 0;
        }

        private void Touch(Fixture a, Fixture b, int index, bool deferCorner)
        {
            // Handlers run between two calls and may have changed bodies and filters.
            if (!a.Body.IsActive || !b.Body.IsActive || !a.ShouldCollide(b))
            {
                return;
            }
            float depth = Geometry.Collide(a, b, out Manifold manifold, out bool corner);
            if (corner && deferCorner)
            {
                m_deferred.Add((a, b));
                return;
            }
            long key = PairKey(a, b);

            if (m_stepPairs.TryGetValue(key, out Contact contact))
            {
                // Already met this step: OnCollision has run (or the contact is persistent).
                if (!contact.Enabled || depth <= -Settings.ContactSlop)
                {
                    return;
                }
                contact.LastTouch = index;
                if (depth > 0f)
                {
                    contact.Manifold = manifold;
                    Respond(contact, depth);
                }
                return;
            }

            // Still touching from the end of the last step: carries on without a new OnCollision.
            bool persistent = index == 0 && m_touching.Contains(key);
            if (persistent ? depth <= -Settings.ContactSlop : depth <= 0f)
            {
                return;
            }

            contact = new Contact(a, b);
            contact.Manifold = manifold;
            m_stepPairs[key] = contact;
            m_contacts.Add(contact);
            contact.LastTouch = index;

            if (!persistent)
            {
                // Both handlers run, each with its own fixture first; either may veto.
                bool acceptA = a.RaiseOnCollision(b, contact);
                bool acceptB = b.RaiseOnCollision(a, contact);
                contact.Enabled = contact.Enabled && acceptA && acceptB;
            }

            if (contact.Enabled && depth > 0f && a.Body.IsActive && b.Body.IsActive)
            {
                Respond(contact, depth);
            }
        }

        /// <summary>Bounces along the contact normal (which a handler may have edited) and pushes the
        /// bodies apart. Static and kinematic bodies are never moved; a bullet does not move the
        /// non-bullet dynamic bodies it hits; other dynamic pairs share the push by mass.</summary>
        private static void Respond(Contact contact, float depth)
        {
            Fixture a = contact.FixtureA;
            Fixture b = contact.FixtureB;
            Body ba = a.Body;
            Body bb = b.Body;
            float invA = InverseMass(ba, bb);
            float invB = InverseMass(bb, ba);
            float invSum = invA + invB;
            Vector2 normal = contact.Manifold.LocalNormal;
            if (invSum <= 0f || normal == Vector2.Zero)
            {
                return;
            }
            normal.Normalize();

            float approach = Vector2.Dot(bb.LinearVelocity - ba.LinearVelocity, normal);
            if (approach < 0f)
            {
                float restitution = Math.Max(a.Restitution, b.Restitution);
                float impulse = -(1f + restitution) * approach / invSum;
                ba.LinearVelocity -= normal * (impulse * invA);
                bb.LinearVelocity += normal * (impulse * invB);
            }

            Vector2 push = normal * (depth / invSum);
            ba.Position -= push * invA;
            bb.Position += push * invB;
        }

        private static float InverseMass(Body body, Body other)
        {
            if (body.BodyType != BodyType.Dynamic)
            {
                return 0f;
            }
            if (other.BodyType == BodyType.Dynamic && other.IsBullet && !body.IsBullet)
            {
                return 0f;
            }
            return 1f / body.Mass;
        }

        private static long PairKey(Fixture a, Fixture b)
        {
            int low = Math.Min(a.Id, b.Id);
            int high = Math.Max(a.Id, b.Id);
            return ((long)low << 32) | (uint)high;
        }

        /// <summary>Calls back for each fixture the segment point1-point2 enters, farthest first, so
        /// a callback that keeps the last point it is given ends with the nearest one. The callback
        /// returns -1 to ignore the hit, 0 to stop, a fraction to clip the ray, 1 to go on.</summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            if (callback == null || point1 == point2)
            {
                return;
            }
            List<(float Fraction, Fixture Fixture, Vector2 Normal)> hits = new List<(float, Fixture, Vector2)>();
            foreach (Body body in m_bodies)
            {
                if (!body.IsActive)
                {
                    continue;
                }
                foreach (Fixture fixture in body.FixtureList)
                {
                    if (Geometry.RayCast(fixture, point1, point2, out float fraction, out Vector2 normal))
                    {
                        hits.Add((fraction, fixture, normal));
                    }
                }
            }
            hits.Sort((p, q) => q.Fraction.CompareTo(p.Fraction));

            float maxFraction = 1f;
            foreach ((float fraction, Fixture fixture, Vector2 normal) in hits)
            {
                if (fraction > maxFraction)
                {
                    continue;
                }
                Vector2 point = point1 + (point2 - point1) * fraction;
                float result = callback(fixture, point, normal, fraction);
                if (result == 0f)
                {
                    return;
                }
                if (result > 0f && result < maxFraction)
                {
                    maxFraction = result;
                }
            }
        }

        /// <summary>Calls back for each fixture whose bounds overlap aabb, until the callback returns
        /// false.</summary>
        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            if (callback == null)
            {
                return;
            }
            for (int i = 0; i < m_bodies.Count; ++i)
            {
                Body body = m_bodies[i];
                if (!body.IsActive)
                {
                    continue;
                }
                for (int j = 0; j < body.FixtureList.Count; ++j)
                {
                    Fixture fixture = body.FixtureList[j];
                    if (fixture.GetBounds().Overlaps(aabb) && !callback(fixture))
                    {
                        return;
                    }
                }
            }
        }
    }
}
