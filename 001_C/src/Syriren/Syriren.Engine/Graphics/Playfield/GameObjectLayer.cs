using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using System.ComponentModel;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Context;
using Syriren.Engine.System.Helper;
using Syriren.Engine.Scene;

namespace Syriren.Engine.Graphics.Playfield
{
    /// <summary>
    /// Manages the game objects of a playfield. The list itself lives on the active scene, and this
    /// layer reads and writes it there. Each lifecycle call is forwarded to every object. Objects
    /// added after Init are initialized and loaded at the start of the next Tick. Objects flagged
    /// MarkForRemove are removed and shut down at the next PostTick. Wrapped runtime objects are
    /// not saveable, and Reset and Uninit drop them. Rendering restarts the renderer batch with
    /// back-to-front sorting and draws objects by priority bucket. Object names are kept unique
    /// without regard to case.
    /// </summary>
    public class GameObjectLayer : Layer
    {
        public class GameObjectLayerReader : ContentTypeReader<GameObjectLayer>
        {
            /// <summary>
            /// The existing instance is reused when one is given, and the shared Layer fields are
            /// read directly into it.
            /// </summary>
            protected override GameObjectLayer Read(ContentReader input, GameObjectLayer existingInstance)
            {
                GameObjectLayer gameObjectLayer = existingInstance;
                if (gameObjectLayer == null)
                {
                    gameObjectLayer = new GameObjectLayer();
                }
                input.ReadRawObject<Layer>(gameObjectLayer);
                return gameObjectLayer;

            }
        }

        /// <summary>
        /// Reads and writes the active scene's list, so swapping scenes changes what this layer
        /// works on.
        /// </summary>
        [Browsable(false)]
        public List<GameObjectData> GameObject2dList
        {
            get { return Scene2d.Active.GameObject2dList; }
            set { Scene2d.Active.GameObject2dList = value; }
        }

        /// <summary>
        /// Pairs a game object with the template it came from and a saveable flag; objects that are
        /// not saveable are dropped by Reset and by Uninit.
        /// </summary>
        public class GameObjectData
        {
            public GameObject2d m_gameObject;

            public GameObjectData(string i_sTemplateName, bool i_bSaveable)
                : this(i_sTemplateName)
            {
                m_bSaveable = i_bSaveable;
            }

            public string m_sGameObjectTemplate = "";
            public bool m_bSaveable = true;

            /// <summary>
            /// Loads the template content and creates a new instance of the class named in the
            /// template. It copies the template's identity fields, gives the object a name unique
            /// within the active playfield, then applies the template's class-scope properties.
            /// </summary>
            public GameObjectData(string i_sTemplateName)
            {
                m_sGameObjectTemplate = i_sTemplateName;

                GameObject2d template = ContextManager.Singleton().LoadContent<GameObject2d>(m_sGameObjectTemplate);

                Type type = Helpers.GetType(template.ClassName);

                m_gameObject = (GameObject2d) Activator.CreateInstance(type);
                m_gameObject.Filename = template.Filename;
                m_gameObject.ObjectType = template.ObjectType;
                m_gameObject.ClassName = template.ClassName;

                m_gameObject.Name = Scene2d.Active.Playfield.GOLayer.GenerateObjectName(m_gameObject);

                m_gameObject.InitProperties(template.GetProperties(GameObjectAttributes.PropertyScope.PS_Class));
            }

            /// <summary>
            /// Builds an object straight from a type without a template file; the type's full name
            /// serves as both the template code and the class name.
            /// </summary>
            public GameObjectData(Type i_type)
            {
                m_sGameObjectTemplate = i_type.FullName;
                m_gameObject = (GameObject2d)Activator.CreateInstance(i_type);
                m_gameObject.Name = Scene2d.Active.Playfield.GOLayer.GenerateObjectName(m_gameObject);

                m_gameObject.Filename = "";
                m_gameObject.ObjectType = "";
                m_gameObject.ClassName = i_type.FullName;
            }

            /// <summary>
            /// Wraps an object made at runtime; it is marked not saveable so Reset and Uninit
            /// remove it.
            /// </summary>
            public GameObjectData(GameObject2d i_gameObject)
            {
                m_gameObject = i_gameObject;
                m_bSaveable = false;
            }

            /// <summary>
            /// Shallow copy, so the clone shares the same game object instance.
            /// </summary>
            public GameObjectData Clone()
            {
                return (GameObjectData)MemberwiseClone();
            }
        }

        GameObjectComparer m_objectComparer = new GameObjectComparer();

        class GameObjectComparer : IComparer<GameObjectData>
        {
            /// <summary>
            /// Orders objects by ascending ObjectPriority, then ascending Y position, then name, so
            /// lower objects come later within a priority.
            /// </summary>
            public int Compare(
               GameObjectData first,
               GameObjectData second)
            {
                if (first.m_gameObject.ObjectPriority != second.m_gameObject.ObjectPriority)
                {
                    if (first.m_gameObject.ObjectPriority > second.m_gameObject.ObjectPriority)
                        return 1;

                    return -1;
                }

                if (first.m_gameObject.Position.Y != second.m_gameObject.Position.Y)
                    return first.m_gameObject.Position.Y.CompareTo(second.m_gameObject.Position.Y);

                return first.m_gameObject.Name.CompareTo(second.m_gameObject.Name);
            }
         }

        public GameObjectLayer()
        {
        }

        public override void Init()
        {
            base.Init();

            for (int i = 0; i < GameObject2dList.Count; ++i)
            {
                GameObject2dList[i].m_gameObject.Init();
            }
        }

        public override void Load()
        {
            base.Load();

            for (int i = 0; i < GameObject2dList.Count; ++i)
            {
                GameObject2dList[i].m_gameObject.Load();
            }
        }

        public override void Uninit()
        {
            base.Uninit();

            // remove extraneous...
            ProcessRemoval(true);

            for (int i = 0; i < GameObject2dList.Count; ++i)
            {
                GameObject2dList[i].m_gameObject.Uninit();
            }
        }

        /// <summary>
        /// The count is taken once, so objects added during this tick wait for the next one. The
        /// first pass initializes and loads anything new. The second pass ticks active objects and
        /// stops early if the scene becomes inactive partway through.
        /// </summary>
        public override void Tick(GameTime gameTime)
        {
            base.Tick(gameTime);

            int objectsToTick = GameObject2dList.Count;

            for (int i = 0; i < objectsToTick; ++i)
            {
                GameObject2d gameObject = GameObject2dList[i].m_gameObject;

                if (!gameObject.Initialized)
                {
                    gameObject.Init();
                    gameObject.Load();
                }
            }

            Scene2d activeScene = Scene2d.Active;

            for (int i = 0; i < objectsToTick && activeScene.IsActive; ++i)
            {
                GameObject2d gameObject = GameObject2dList[i].m_gameObject;

                if (!gameObject.Active)
                    continue;

                gameObject.Tick(gameTime);
            }
        }

        /// <summary>
        /// Marked objects are removed first so they get no PostTick. Child links are then updated
        /// over and over until a full pass reports no change, so links that depend on one another
        /// settle in a single frame.
        /// </summary>
        public override void PostTick()
        {
            base.PostTick();

            ProcessRemoval(false);

            foreach (GameObjectData data in GameObject2dList)
            {
                GameObject2d go = data.m_gameObject;

                if (!go.Active)
                    continue;

                if (!go.Initialized )
                    continue;

                go.PostTick();
            }
            bool bRepeat;
            do
            {
                bRepeat = false;

                foreach (GameObjectData data in GameObject2dList)
                {
                    GameObject2d go = data.m_gameObject;

                    if (!go.Active)
                        continue;

                    if (!go.Initialized)
                        continue;

                    if (go.UpdateChildLink())
                        bRepeat = true;
                }
            } while (bRepeat);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        /// With the flag set, objects that are not saveable are removed along with marked ones.
        /// </summary>
        void ProcessRemoval(bool i_bRemoveSpawnedObjects)
        {
            for (int i = GameObject2dList.Count - 1; i >= 0; --i)
            {
                if (GameObject2dList[i].m_gameObject.MarkForRemove ||
                    (i_bRemoveSpawnedObjects && !GameObject2dList[i].m_bSaveable))
                {
                    GameObject2dList[i].m_gameObject.Uninit();
                    GameObject2dList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Unset draws all the normal buckets, BottomMost through TopMost, as well as objects whose
        /// own priority is Unset.
        /// </summary>
        public override void Render()
        {
            base.Render();
            Render(PrioritySettings.Priority.Unset);
        }

        /// <summary>
        /// An object draws when its priority equals the one requested. The Unset pass also draws
        /// BottomMost through TopMost, so UnderPlayfield and OverPlayfield objects only draw when
        /// asked for by name. The batch is restarted with the camera offset and back-to-front
        /// sorting, and afterwards a batch with default sorting is reopened for whatever draws
        /// next.
        /// </summary>
        public void Render(PrioritySettings.Priority i_priorityToRender )
        {
            if (Hidden)
                return;

            Renderer renderer = Renderer.Singleton;
            Vector2 offset = -Scene2d.Active.GameCamera.Position2D;
            renderer.End();
            renderer.Begin(false, offset, SpriteSortMode.BackToFront);

            foreach (GameObjectData data in GameObject2dList)
            {
                GameObject2d gameObject = data.m_gameObject;

                if (!gameObject.Active)
                    continue;

                PrioritySettings.Priority priority = gameObject.ObjectPriority;

                bool bRender = (i_priorityToRender == priority);

                if (!bRender && i_priorityToRender == PrioritySettings.Priority.Unset)
                {
                    if (priority == PrioritySettings.Priority.Bottom ||
                        priority == PrioritySettings.Priority.BottomMost ||
                        priority == PrioritySettings.Priority.Default ||
                        priority == PrioritySettings.Priority.Top ||
                        priority == PrioritySettings.Priority.TopMost)
                        bRender = true;
                }

                if (!gameObject.Initialized)
                    continue;

                if (bRender)
                    gameObject.Render();
            }

            renderer.End();
            renderer.Begin(false, offset);
        }


        public override void RenderDebug()
        {
            base.RenderDebug();

            foreach (GameObjectData data in GameObject2dList)
            {
                GameObject2d gameObject = data.m_gameObject;

                gameObject.RenderDebug();
            }
        }

        public override void RenderEditor()
        {
            base.Render();

            if (Hidden)
                return;

            foreach (GameObjectData data in GameObject2dList)
            {
                GameObject2d gameObject = data.m_gameObject;

                gameObject.RenderEditor();
            }
        }

        #region General Functions
        /// <summary>
        /// Objects that are not saveable are shut down and removed first, and only the remaining
        /// saveable ones are reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            for (int i = GameObject2dList.Count -1; i >= 0; --i)
            {
                if (GameObject2dList[i].m_bSaveable == false )
                {
                    GameObject2dList[i].m_gameObject.Uninit();
                    GameObject2dList.RemoveAt(i);
                }
            }

            for (int i = GameObject2dList.Count -1; i >= 0; --i)
            {
                if (GameObject2dList[i].m_bSaveable == true)
                {
                    GameObject2dList[i].m_gameObject.Reset();
                }
            }
        }

        #endregion

        /// <summary>
        /// The new object is positioned before Init and Reset run. The entry returned is the one
        /// just added at the end of the list.
        /// </summary>
        public GameObjectData CreateObject(string i_sFilename, Vector2 i_vPos)
        {
            GameObject2dList.Add(new GameObjectData(i_sFilename));
            GameObjectData data = GameObject2dList[GameObject2dList.Count - 1];
            data.m_gameObject.Position2D = i_vPos;
            data.m_gameObject.Init();
            data.m_gameObject.Reset();

            return data;
        }

        /// <summary>
        /// The object is not initialized here; the next Tick calls Init and Load if it is not yet
        /// initialized.
        /// </summary>
        public void AddGameObject(GameObject2d i_gameObject)
        {
            GameObject2dList.Add(new GameObjectData(i_gameObject));
        }

        /// <summary>
        /// Removes only the first entry holding this exact instance and shuts it down at once,
        /// unlike MarkForRemove, which waits for PostTick.
        /// </summary>
        public void RemoveGameObject( GameObject2d i_pGameObject )
        {
            for (int i = 0; i < GameObject2dList.Count; ++i)
            {
                if ( GameObject2dList[i].m_gameObject == i_pGameObject )
                {
                    GameObject2dList[i].m_gameObject.Uninit();
                    GameObject2dList.RemoveAt(i);

                    break;
                }
            }
        }

        /// <summary>
        /// Compares names without regard to case and ignores the object's own entry, so an object
        /// keeping its current name is not a clash.
        /// </summary>
        public bool IsNameInUse( GameObject2d i_gameObject, string i_sName )
        {
            for (int i = 0; i < GameObject2dList.Count; ++i)
            {
                if (i_gameObject != GameObject2dList[i].m_gameObject
                    && i_sName.ToLower() == GameObject2dList[i].m_gameObject.Name.ToLower())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An empty name is replaced by a generated one. A taken name gets a three-digit suffix
        /// that counts up until it is free: "Crate" becomes "Crate_001", then "Crate_002", and past
        /// 999 the suffix simply grows longer.
        /// </summary>
        public string ValidateObjectName( GameObject2d i_gameObject, string i_sName )
        {
            if (i_sName == "")
                return GenerateObjectName(i_gameObject);

            string sName = i_sName;

            if (true == IsNameInUse(i_gameObject, sName))
            {
                int id = 1;

                string newName = String.Format("{0}_{1:000}", i_sName, id);
                while ( IsNameInUse( i_gameObject, newName ))
                {
                    ++id;
                    newName = String.Format("{0}_{1:000}", i_sName, id);
                }

                sName = newName;
            }

            return sName;
        }

        /// <summary>
        /// The base name comes from the object's file name, or from the runtime type's short name
        /// when that is empty, and is then made unique.
        /// </summary>
        public string GenerateObjectName( GameObject2d i_gameObject)
        {
            string name = Syriren.System.Helper.PathManager.GetFilename(i_gameObject.Filename, true);
            if (name == "")
                name = i_gameObject.GetType().Name;

            return ValidateObjectName(i_gameObject, name ); 
        }

        /// <summary>
        /// Reorders the scene's list in place, which changes tick and render order for later
        /// frames.
        /// </summary>
        public void SortGameObjects()
        {
            GameObject2dList.Sort(m_objectComparer);
        }
    }
}
