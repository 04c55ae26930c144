using Syriren.Engine.Scene;

namespace Syriren.Engine
{
    /// <summary>
    /// A reference to another object of the scene by its Name (set from the scene data).
    /// </summary>
    public class GameObjectLink
    {
        private string m_sName = "";

        public string Name
        {
            get { return m_sName; }
            set { m_sName = value ?? ""; }
        }

        /// <summary>
        /// The object of the active scene with that name, null when there is none.
        /// </summary>
        public GameObject2d GetLink()
        {
            Scene2d scene = Scene2d.Active;
            if (m_sName == "" || scene == null)
            {
                return null;
            }
            return scene.FindObject(m_sName);
        }
    }
}
