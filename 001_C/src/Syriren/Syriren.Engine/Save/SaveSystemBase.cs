using System;
using System.IO;
using Microsoft.Xna.Framework;
using Syriren.System.Utilities;

namespace Syriren.Engine.Save
{
    /// <summary>
    /// One save file, ApplicationData/company/game/file (on Linux $XDG_CONFIG_HOME, else ~/.config).
    /// Loads and saves are done at once, when requested; a save replaces the file atomically.
    /// </summary>
    public class SaveSystemBase
    {
        private const string SAVE_TEMP_EXTENSION = ".tmp";

        static SaveSystemBase ms_singleton;

        string m_sFilename;
        bool m_bLoadedSave;
        bool m_bPlayerWontSave;

        SaveSystemBase()
        {
            ms_singleton = this;
        }

        public static SaveSystemBase Singleton
        {
            get
            {
                if (ms_singleton == null)
                    new SaveSystemBase();
                return ms_singleton;
            }
        }

        public void Init(string i_sCompany, string i_sGame, string i_sFile)
        {
            // DoNotVerify: the folder may not exist yet (it is created by the first save)
            string root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            m_sFilename = Path.Combine(root, i_sCompany, i_sGame, i_sFile);
            m_bLoadedSave = false;
        }

        /// <summary>
        /// Requests are served at once, so nothing is left to do here.
        /// </summary>
        public void Tick()
        {
        }

        /// <summary>
        /// True once Init has named the save file: loads and saves can be requested.
        /// </summary>
        public bool Ready
        {
            get { return m_sFilename != null; }
        }

        /// <summary>
        /// When set, saves are skipped (the player goes on without saving).
        /// Set too when the save file cannot be written.
        /// </summary>
        public bool PlayerWontSave
        {
            get { return m_bPlayerWontSave; }
            set { m_bPlayerWontSave = value; }
        }

        /// <summary>
        /// True when the save in memory matches the save file: it was loaded from it or written to it.
        /// </summary>
        public bool LoadedSave(PlayerIndex i_player)
        {
            return m_bLoadedSave;
        }

        public void RequestLoad(SaveBase i_save, PlayerIndex i_player)
        {
            if (!Ready)
                return;

            m_bLoadedSave = false;
            if (!File.Exists(m_sFilename))
                return;

            try
            {
                byte[] data = File.ReadAllBytes(m_sFilename);
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
                {
                    i_save.Read(reader);
                }
                m_bLoadedSave = true;
            }
            catch (Exception e)
            {
                // an unreadable save is no save: the next save replaces it
                Trace.WriteLine("SaveSystem: cannot read " + m_sFilename + ": " + e.Message);
            }
        }

        public void RequestSave(SaveBase i_save, PlayerIndex i_player)
        {
            if (!Ready || m_bPlayerWontSave)
                return;

            string tempFilename = m_sFilename + SAVE_TEMP_EXTENSION;
            try
            {
                MemoryStream stream = new MemoryStream();
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    i_save.Write(writer);
                    writer.Flush();
                    Directory.CreateDirectory(Path.GetDirectoryName(m_sFilename));
                    using (FileStream file = new FileStream(tempFilename, FileMode.Create, FileAccess.Write))
                    {
                        stream.WriteTo(file);
                        file.Flush(true);
                    }
                }
                File.Move(tempFilename, m_sFilename, true);
                m_bLoadedSave = true;
            }
            catch (IOException e)
            {
                Trace.WriteLine("SaveSystem: cannot write " + m_sFilename + ": " + e.Message);
                m_bPlayerWontSave = true;
            }
            catch (UnauthorizedAccessException e)
            {
                Trace.WriteLine("SaveSystem: cannot write " + m_sFilename + ": " + e.Message);
                m_bPlayerWontSave = true;
            }
        }
    }
}
