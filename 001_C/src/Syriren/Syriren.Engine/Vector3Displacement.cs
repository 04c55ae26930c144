using System;

using Microsoft.Xna.Framework;

namespace Syriren.Engine
{
    /// <summary>
    /// A displacement moved by a speed and an acceleration (e.g. the paddle's bump when a ball hits it).
    /// A non-zero MaxSpeed component caps the speed on that axis (its sign is ignored).
    /// </summary>
    public class Vector3Displacement
    {
        private Vector3 m_vPosition;
        private Vector3 m_vSpeed;
        private Vector3 m_vAcceleration;
        private Vector3 m_vMaxSpeed;

        public Vector3 Position
        {
            get { return m_vPosition; }
            set { m_vPosition = value; }
        }

        public Vector3 Speed
        {
            get { return m_vSpeed; }
            set { m_vSpeed = value; }
        }

        public Vector3 Acceleration
        {
            get { return m_vAcceleration; }
            set { m_vAcceleration = value; }
        }

        public Vector3 MaxSpeed
        {
            get { return m_vMaxSpeed; }
            set { m_vMaxSpeed = value; }
        }

        public void Tick(GameTime i_gameTime)
        {
            float dt = (float)i_gameTime.ElapsedGameTime.TotalSeconds;

            m_vSpeed += m_vAcceleration * dt;
            m_vSpeed.X = CapSpeed(m_vSpeed.X, m_vMaxSpeed.X);
            m_vSpeed.Y = CapSpeed(m_vSpeed.Y, m_vMaxSpeed.Y);
            m_vSpeed.Z = CapSpeed(m_vSpeed.Z, m_vMaxSpeed.Z);

            m_vPosition += m_vSpeed * dt;
        }

        private static float CapSpeed(float i_fSpeed, float i_fMax)
        {
            if (i_fMax == 0.0f)
                return i_fSpeed;

            float max = Math.Abs(i_fMax);
            return MathHelper.Clamp(i_fSpeed, -max, max);
        }
    }
}
