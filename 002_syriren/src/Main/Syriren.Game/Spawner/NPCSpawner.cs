/*
 * Fills the active scene with a fixed number of NPCs placed at random free spots each time the
 * spawner is reset. Reset clears the list of spawned objects and calls SpawnNPCs. SpawnNPCs picks
 * positions within the collision layer's bounds by rejection sampling and adds each NPC both to
 * the scene's game object layer and to its own list. Scene2d.Active must have a playfield before
 * Reset runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Syriren.Engine;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Scene;

namespace Syriren.Game.Spawner
{
    public class NPCSpawner : GameObject2d
    {
        List<GameObject2d> m_spawnNPCs = new List<GameObject2d>();

        private const int NPCSPAWNER_MAX_NPCS = 50;

        public NPCSpawner()
        {
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Load()
        {
            base.Load();
        }

        public override void Reset()
        {
            base.Reset();
            m_spawnNPCs.Clear();
            SpawnNPCs();
        }

        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);
        }

        public override void Render()
        {
            base.Render();
        }

        private void SpawnNPCs()
        {
            Scene2d scene2d = Scene2d.Active;

            TileLayer collisions = scene2d.Playfield.CollisionLayer;
            // The collision layer's size multiplied by its tile scale gives the sampling area; for
            // example, 40×30 scaled by 16 gives 640×480.
            Vector2 size = collisions.Size * collisions.TileScale;

            Rectangle rect = new Rectangle(0, 0, (int)size.X, (int)size.Y);

            for (int i = 0; i < NPCSPAWNER_MAX_NPCS; i++)
            {
                GameObjectLayer.GameObjectData npcData = new GameObjectLayer.GameObjectData("2d\\Actor2d\\NPC\\NPC1", false);

                // on free tiles: the villager stands on two of them
                Vector2 position;
                // Positions are drawn again until both tiles are free, and if the layer holds no
                // such pair this loop does not end.
                do
                {
                    position = SyrirenMath.GetRandom(rect);
                }
                while (!IsFreeTile(collisions, position) || !IsFreeTile(collisions, position + new Vector2(collisions.TileScale, 0)));

                npcData.m_gameObject.Position2D = position;
                m_spawnNPCs.Add(npcData.m_gameObject);
                scene2d.Playfield.GOLayer.AddGameObject(npcData.m_gameObject);

                // the layer would only initialize it: it starts like the scene's own objects
                npcData.m_gameObject.Init();
                npcData.m_gameObject.Reset();
            }
        }

        /// <summary>
        /// A tile counts as free only when it exists and has id 0, so a null tile is treated as
        /// blocked.
        /// </summary>
        private static bool IsFreeTile(TileLayer i_collisions, Vector2 i_vPosition)
        {
            Tile tile = i_collisions.GetTileAtPosition(i_vPosition);
            return tile != null && tile.tileId == 0;
        }

        void ReactivateNPC(GameObject2d i_npc)
        {

        }
    }
}
