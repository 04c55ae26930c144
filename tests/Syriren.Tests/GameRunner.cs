using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine.Context;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syriren.Tests
{
    /// <summary>
    /// Runs the real game class frame by frame with a steady clock, under the test's display
    /// (xvfb-run), with the save folder in a fresh temporary directory. Keys are pressed by
    /// filling MonoGame's keyboard state, which the game's InputManager reads each frame.
    /// </summary>
    public sealed class GameRunner : IDisposable
    {
        public const float FRAME = 1f / 60f;

        /// <summary>
        /// These members are found by name. A renamed member gives null here and a
        /// NullReferenceException at first use.
        /// </summary>
        static readonly MethodInfo ms_update = typeof(Microsoft.Xna.Framework.Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo ms_draw = typeof(Microsoft.Xna.Framework.Game).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo ms_keys = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic);

        readonly SyrirenGame m_game;
        TimeSpan m_total;

        public string ConfigFolder { get; }

        public GameRunner(string i_sConfigFolder = null)
        {
            // A new folder is made per run unless one is passed. Passing an earlier runner's
            // ConfigFolder reopens its save, as a restart would.
            ConfigFolder = i_sConfigFolder ?? Path.Combine(Path.GetTempPath(), "syriren-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigFolder);
            // The save goes under XDG_CONFIG_HOME (see SavePath). This variable, like the
            // singletons and the key list, is process-wide, which is why the assembly turns off
            // parallel tests.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);

            // Done before the game is built, so its constructor creates fresh singletons.
            ResetSingletons();
            SyrirenGame.StartWindowed = true;
            m_game = new SyrirenGame();
            // RunOneFrame initializes the game and loads content before Frames calls Update
            // directly.
            m_game.RunOneFrame();
            SetActive();
        }

        public SyrirenGame Game => m_game;

        /// <summary>
        /// Each run starts like a new process: the game's singletons (static fields holding an
        /// instance of their own class) are dropped so the game creates them again.
        /// </summary>
        static void ResetSingletons()
        {
            foreach (Type l_type in typeof(SyrirenGame).Assembly.GetTypes())
            {
                foreach (FieldInfo l_field in l_type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Only reference-type fields typed as their own class are cleared. Readonly
                    // and const fields are skipped because reflection cannot set them.
                    if (l_field.FieldType == l_type && !l_field.IsInitOnly && !l_field.IsLiteral && !l_type.IsValueType)
                    {
                        l_field.SetValue(null, null);
                    }
                }
            }
        }

        public string SavePath => Path.Combine(ConfigFolder, "Example Studio", "Wizorb", "GameSave.sav");

        /// <summary>The save as the game wrote it to disk.</summary>
        public Syriren.Game.SaveGame ReadSave()
        {
            Syriren.Game.SaveGame l_save = new Syriren.Game.SaveGame();
            // File.OpenRead throws if the game has not saved yet.
            using (BinaryReader l_reader = new BinaryReader(File.OpenRead(SavePath)))
            {
                l_save.Read(l_reader);
            }
            return l_save;
        }

        /// <summary>The context on top of the ContextManager's stack (what the player sees).</summary>
        public Context ActiveContext
        {
            get
            {
                var l_contexts = (List<Context>)typeof(ContextManager).GetField("m_contexts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ContextManager.Singleton());
                return l_contexts.Count > 0 ? l_contexts[l_contexts.Count - 1] : null;
            }
        }

        void SetActive()
        {
            // Xvfb has no window manager to give the window focus: the game only ticks its
            // contexts while it is the active window.
            object l_platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_game);
            l_platform.GetType().GetProperty("IsActive", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(l_platform, true);
        }

        public void Frames(int i_iCount)
        {
            for (int i = 0; i < i_iCount; ++i)
            {
                TimeSpan l_elapsed = TimeSpan.FromSeconds(FRAME);
                m_total += l_elapsed;
                // Every frame is exactly 1/60 s of game time, so a timed wait runs the same number
                // of frames on every run.
                GameTime l_time = new GameTime(m_total, l_elapsed);
                FrameworkDispatcher.Update();       // Game.Tick does this: sound instances report their end
                ms_update.Invoke(m_game, new object[] { l_time });
                ms_draw.Invoke(m_game, new object[] { l_time });
            }
        }

        public void Seconds(float i_fSeconds)
        {
            // Rounded up to whole frames, so 0.5 s runs 30 frames.
            Frames((int)Math.Ceiling(i_fSeconds / FRAME));
        }

        /// <summary>Runs frames until the condition holds; fails after the given time.</summary>
        public void Until(Func<bool> i_condition, float i_fMaxSeconds, string i_sWhat)
        {
            for (float t = 0; t < i_fMaxSeconds; t += FRAME)
            {
                // Checked before each frame, so a condition that is already true runs no frame. 15
                // seconds allow at most 900 frames.
                if (i_condition())
                {
                    return;
                }
                Frames(1);
            }
            Assert.True(i_condition(), "timed out waiting for " + i_sWhat);
        }

        /// <summary>Holds the keys down for a few frames, then releases them for a few frames.</summary>
        public void Press(params Keys[] i_keys)
        {
            var l_keys = (List<Keys>)ms_keys.GetValue(null);
            l_keys.AddRange(i_keys);
            // Keys are held for three frames and released for three, 0.1 s in all. The release
            // lets the next Press read as a new press.
            Frames(3);
            l_keys.Clear();
            Frames(3);
        }

        public void Dispose()
        {
            ((List<Keys>)ms_keys.GetValue(null)).Clear();
            m_game.Dispose();
        }
    }
}

namespace Syriren.Tests
{
    public static class Private
    {
        /// <summary>Reads a private field (a menu's current state) by name.</summary>
        public static object Get(object i_object, string i_sField)
        {
            // Walks the base types because GetField does not return a base class's private fields.
            for (Type l_type = i_object.GetType(); l_type != null; l_type = l_type.BaseType)
            {
                FieldInfo l_field = l_type.GetField(i_sField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (l_field != null)
                {
                    return l_field.GetValue(i_object);
                }
            }
            throw new ArgumentException(i_sField);
        }
    }
}
