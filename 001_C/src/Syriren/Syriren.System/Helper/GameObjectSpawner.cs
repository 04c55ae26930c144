using Microsoft.Xna.Framework;

using Syriren.Engine;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Helper;

namespace Syriren.System.Helper
{
    /// <summary>
    /// Creates objects at run time in the active scene.
    /// </summary>
    public static class GameObjectSpawner
    {
        /// <summary>
        /// Creates an object from a template asset (or a class name), as the scene reader does, puts
        /// it at i_vPosition in the active scene as a spawned (non-saveable) object, and Inits and
        /// Resets it so it is ready to use. The scene's Reset removes it.
        /// </summary>
        public static GameObject2d Spawn(string i_sTemplate, Vector3 i_vPosition)
        {
            GameObjectLayer.GameObjectData data;

            global::System.Type type = Helpers.GetType(i_sTemplate);
            if (type != null)
            {
                data = new GameObjectLayer.GameObjectData(type);
                data.m_bSaveable = false;
            }
            else
            {
                data = new GameObjectLayer.GameObjectData(i_sTemplate, false);
            }

            GameObject2d gameObject = data.m_gameObject;
            gameObject.Position = i_vPosition;

            Scene2d.Active.GameObject2dList.Add(data);

            gameObject.Init();
            gameObject.Reset();

            return gameObject;
        }
    }
}
