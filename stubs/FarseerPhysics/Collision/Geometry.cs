// Stand-in for Farseer Physics, written from the game's callers (not from Farseer's source).
// Contact and ray tests between the two shapes: circles and axis-aligned boxes (a polygon is taken
// as the box of its vertices). Everything is in world pixels; y points down.

using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Collision
{
    internal static class Geometry
    {
        /// <summary>How deep A and B overlap (negative: the gap between them), the unit normal from A
        /// towards B and a point of the touching region. Box pairs use the bodies' positions at the
        /// start of the sub-step to tell which face was crossed. corner is true when the shapes met
        /// corner-first (the world resolves those last, so that a ball hitting the seam between two
        /// bricks bounces off their common face, not off the hidden corner).</summary>
        public static float Collide(Fixture a, Fixture b, out Manifold manifold, out bool corner)
        {
            corner = false;
            bool circleA = a.Shape is CircleShape;
            bool circleB = b.Shape is CircleShape;
            if (circleA && circleB)
            {
                return CircleCircle(a.Body.Position, ((CircleShape)a.Shape).Radius,
                    b.Body.Position, ((CircleShape)b.Shape).Radius, out manifold);
            }
            // A circle against a polygon also meets the polygon's bounding box, and so do two
            // polygons below. Farseer tests a polygon's own edges and rotation instead.
            if (circleA)
            {
                return CircleBox(a.Body.Position, ((CircleShape)a.Shape).Radius, b.GetBounds(), out manifold, out corner);
            }
            if (circleB)
            {
                float depth = CircleBox(b.Body.Position, ((CircleShape)b.Shape).Radius, a.GetBounds(), out manifold, out corner);
                manifold.LocalNormal = -manifold.LocalNormal;
                return depth;
            }
            return BoxBox(a.GetBounds(), b.GetBounds(),
                a.GetBoundsAt(a.Body.PreviousPosition), b.GetBoundsAt(b.Body.PreviousPosition), out manifold, out corner);
        }

        private static float CircleCircle(Vector2 ca, float ra, Vector2 cb, float rb, out Manifold manifold)
        {
            Vector2 d = cb - ca;
            float distance = d.Length();
            // Coincident centres give a downward normal in this stub. Farseer uses (1, 0) in that
            // case.
            Vector2 normal = distance > 1e-6f ? d / distance : Vector2.UnitY;
            float depth = ra + rb - distance;
            manifold.LocalNormal = normal;
            manifold.LocalPoint = ca + normal * (ra - depth * 0.5f);
            return depth;
        }

        /// <summary>Circle first: the normal points from the circle towards the box.</summary>
        private static float CircleBox(Vector2 c, float r, AABB box, out Manifold manifold, out bool corner)
        {
            Vector2 closest = Vector2.Clamp(c, box.LowerBound, box.UpperBound);
            corner = closest.X != c.X && closest.Y != c.Y;
            if (closest != c)
            {
                Vector2 d = closest - c;
                float distance = d.Length();
                manifold.LocalNormal = d / distance;
                manifold.LocalPoint = closest;
                return r - distance;
            }

            // The centre is inside the box: leave through the nearest face.
            float left = c.X - box.LowerBound.X;
            float right = box.UpperBound.X - c.X;
            float top = c.Y - box.LowerBound.Y;
            float bottom = box.UpperBound.Y - c.Y;
            float nearest = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
            if (nearest == left)
            {
                manifold.LocalNormal = Vector2.UnitX;
                manifold.LocalPoint = new Vector2(box.LowerBound.X, c.Y);
            }
            else if (nearest == right)
            {
                manifold.LocalNormal = -Vector2.UnitX;
                manifold.LocalPoint = new Vector2(box.UpperBound.X, c.Y);
            }
            else if (nearest == top)
            {
                manifold.LocalNormal = Vector2.UnitY;
                manifold.LocalPoint = new Vector2(c.X, box.LowerBound.Y);
            }
            else
            {
                manifold.LocalNormal = -Vector2.UnitY;
                manifold.LocalPoint = new Vector2(c.X, box.UpperBound.Y);
            }
            return r + nearest;
        }

        private static float BoxBox(AABB a, AABB b, AABB aBefore, AABB bBefore, out Manifold manifold, out bool corner)
        {
            corner = false;
            float overlapX = Overlap(a.LowerBound.X, a.UpperBound.X, b.LowerBound.X, b.UpperBound.X);
            float overlapY = Overlap(a.LowerBound.Y, a.UpperBound.Y, b.LowerBound.Y, b.UpperBound.Y);
            float beforeX = Overlap(aBefore.LowerBound.X, aBefore.UpperBound.X, bBefore.LowerBound.X, bBefore.UpperBound.X);
            float beforeY = Overlap(aBefore.LowerBound.Y, aBefore.UpperBound.Y, bBefore.LowerBound.Y, bBefore.UpperBound.Y);

            bool alongX;
            if (overlapX <= 0f || overlapY <= 0f)
            {
                alongX = overlapX < overlapY;         // apart or just touching: the open axis
            }
            else if (beforeX > 0f && beforeY <= 0f)
            {
                alongX = false;                        // crossed a horizontal face this sub-step
            }
            else if (beforeY > 0f && beforeX <= 0f)
            {
                alongX = true;                         // crossed a vertical face this sub-step
            }
            else if (beforeX <= 0f && beforeY <= 0f)
            {
                // Came in across a corner: the face crossed last is the one that was hit.
                corner = true;
                Vector2 move = (Center(b) - Center(bBefore)) - (Center(a) - Center(aBefore));
                float sinceX = Math.Abs(move.X) > 1e-6f ? overlapX / Math.Abs(move.X) : float.MaxValue;
                float sinceY = Math.Abs(move.Y) > 1e-6f ? overlapY / Math.Abs(move.Y) : float.MaxValue;
                alongX = sinceX == sinceY ? overlapX < overlapY : sinceX < sinceY;
            }
            else
            {
                alongX = overlapX < overlapY;         // already overlapping: the shallowest way out
            }

            // Which side B is on: from before the sub-step if they were apart on that axis then.
            Vector2 side = (alongX ? beforeX : beforeY) <= 0f ? Center(bBefore) - Center(aBefore) : Center(b) - Center(a);
            if (alongX)
            {
                manifold.LocalNormal = new Vector2(side.X < 0f ? -1f : 1f, 0f);
            }
            else
            {
                manifold.LocalNormal = new Vector2(0f, side.Y < 0f ? -1f : 1f);
            }
            manifold.LocalPoint = new Vector2(
                (Math.Max(a.LowerBound.X, b.LowerBound.X) + Math.Min(a.UpperBound.X, b.UpperBound.X)) * 0.5f,
                (Math.Max(a.LowerBound.Y, b.LowerBound.Y) + Math.Min(a.UpperBound.Y, b.UpperBound.Y)) * 0.5f);
            return alongX ? overlapX : overlapY;
        }

        private static float Overlap(float minA, float maxA, float minB, float maxB)
        {
            return Math.Min(maxA, maxB) - Math.Max(minA, minB);
        }

        private static Vector2 Center(AABB box)
        {
            return (box.LowerBound + box.UpperBound) * 0.5f;
        }

        /// <summary>Where the segment p1-p2 enters the fixture: the fraction along the segment and the
        /// normal of the face entered. A segment starting inside the fixture does not hit it.</summary>
        public static bool RayCast(Fixture fixture, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            Vector2 d = p2 - p1;
            fraction = 0f;
            normal = Vector2.Zero;

            if (fixture.Shape is CircleShape circle)
            {
                Vector2 f = p1 - fixture.Body.Position;
                float r = circle.Radius;
                float a = Vector2.Dot(d, d);
                float b = 2f * Vector2.Dot(f, d);
                float c = Vector2.Dot(f, f) - r * r;
                float disc = b * b - 4f * a * c;
                if (a < 1e-12f || c < 0f || disc < 0f)
                {
                    return false;
                }
                float t = (-b - MathF.Sqrt(disc)) / (2f * a);
                if (t < 0f || t > 1f)
                {
                    return false;
                }
                fraction = t;
                normal = (f + d * t) / r;
                return true;
            }

            AABB box = fixture.GetBounds();
            float enter = float.MinValue;
            float exit = float.MaxValue;
            for (int axis = 0; axis < 2; ++axis)
            {
                float start = axis == 0 ? p1.X : p1.Y;
                float delta = axis == 0 ? d.X : d.Y;
                float min = axis == 0 ? box.LowerBound.X : box.LowerBound.Y;
                float max = axis == 0 ? box.UpperBound.X : box.UpperBound.Y;
                if (Math.Abs(delta) < 1e-9f)
                {
                    if (start < min || start > max)
                    {
                        return false;
                    }
                    continue;
                }
                float tNear = ((delta > 0f ? min : max) - start) / delta;
                float tFar = ((delta > 0f ? max : min) - start) / delta;
                if (tNear > enter)
                {
                    enter = tNear;
                    normal = axis == 0 ? new Vector2(delta > 0f ? -1f : 1f, 0f) : new Vector2(0f, delta > 0f ? -1f : 1f);
                }
                exit = Math.Min(exit, tFar);
            }
            if (enter > exit || enter < 0f || enter > 1f)
            {
                return false;
            }
            fraction = enter;
            return true;
        }
    }
}
