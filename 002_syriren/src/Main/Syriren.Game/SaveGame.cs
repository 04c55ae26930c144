/*
 * Holds the player's progress and some game-wide settings. Reset fills in new-game defaults and
 * runs from the constructor. Write and Read serialise everything after SaveBase's data in one
 * fixed binary order, and the two methods must stay field-for-field in step. Several values come
 * from singletons rather than fields: rumble, volumes, leaderboard username, achievements,
 * language and fullscreen. Write reads them from the singletons and Read applies them straight
 * back. Read uses the stored version to skip blocks that older files lack, then marks the object
 * as the current version.
 */
using System.IO;
using Syriren.Engine;
using Syriren.Game.Menu;
using Syriren.Game.Actor.Objects;
using Syriren.Engine.Save;
using Syriren.System.Input;
using Syriren.Engine.Audio;
using Syriren.Engine.Context;
using Syriren.Engine.Scene;
using Syriren.Engine.System.Leaderboards;
using Syriren.Engine.System.Achievements;
using Syriren.Engine.System.Localisation;
using Syriren.Engine.Graphics;


namespace Syriren.Game
{
    public class SaveGame : SaveBase
    {
        /// <summary>
        /// Read checks this number against the file's version. Achievements and language are only
        /// read from version 2 on, and fullscreen from version 3 on.
        /// </summary>
        public const int SAVEGAME_CURRENTVERSION = 3;
        public int		m_iVersion = SAVEGAME_CURRENTVERSION;
		public bool		m_bOnIntro = true;
		public bool		m_bSeenMayorIntro = false;
        public int		m_difficulty = 1;
        public int		m_iLives = 1;
        public float	m_fMagic;	
        public int		m_iKeys;
        public float	m_fCoins;
        /// <summary>
        /// The Reset loops and the four-entry loops in Write and Read use literal sizes (6, 11 and
        /// 4) that must match these arrays.
        /// </summary>
        public int[]	m_iScores = new int[6];
        public bool[]	m_repairStates = new bool[11];
        public bool[]	m_sacredChildSaved = new bool[4];
        public bool[]	m_amuletPickedUp = new bool[4];
        public bool[]	m_justSavedSacredChild = new bool[4];
        /// <summary>
        /// Reset does not touch this field, m_difficulty, m_iPaddleSpeed or m_iVersion, so their
        /// initial values or the values loaded by Read persist.
        /// </summary>
        public int		m_iCurrentWorld = int.MaxValue;

		public bool		m_bHasStrongball;
		public bool		m_bHasSlowBall;
		public bool		m_bHasMultiball;
		public bool		m_bHasLongWand;
		public bool		m_bHasMagnet;

		public int		m_iRampartHP;
		public bool		m_bBigStar;

		/// <summary>
		/// The constructor's Reset overrides this initial value with 0.
		/// </summary>
		public int		m_iUnlockedWorld = 1;
		public bool		m_bJustUnlockedWorld = false;

		public int		m_iNbContinues = 3;
		public int      m_iPaddleSpeed = 1;
        

		public	int     m_iCurrentLevel = 0;
		public	float	m_fScore;
		public	float	m_fWorldScore;
		public	float	m_fWorldCoins;
		public	int		m_iWorldKeys;
		public	float	m_fWorldMagic;

		public	int		m_iWorldLives;
		public	int		m_iMoneySpentInWorld;
		public	int		m_iBallsLostInWorld;
		public	int		m_iBallsLostInLevel;
		public  int		m_iPickupsLostInLevel;

		public	bool	m_bInWorld;
		public	bool	m_bOnSacredChildPath;
		public	float	m_fBeforeLevelMagic;
		public	int		m_iBeforeLevelKeys;

	 
        public SaveGame() : base()
		{
			// Values assigned in Reset override the field initialisers above. For example, coins
			// start at 300.
			Reset();
		}


		public void Reset()
		{
			m_bOnIntro		= true;
			m_bSeenMayorIntro = false;
			m_fCoins		= 300;
			m_iKeys			= 0;
			m_iLives		= 1;
			m_iNbContinues	= 3;
			m_fMagic		= 100.0f;

			m_bHasMultiball = false;
			m_bHasLongWand  = false;
			m_bHasMagnet	= false;
			m_bHasStrongball= false;
			m_bHasSlowBall  = false;		
			m_iRampartHP    = 0;
			m_bBigStar      = false;
		
			for( int i = 0 ; i < 6 ; ++i )
			{
				m_iScores[i] = 0;
            }
            for (int i = 0; i < 11; ++i)
            {
                m_repairStates[i] = false;
            }
			for( int i = 0 ; i < 4 ; ++i )
			{
				m_sacredChildSaved[i]	  = false;
				m_amuletPickedUp[i]		  = false;
				m_justSavedSacredChild[i] = false; 
			}

			
			m_iUnlockedWorld	= 0;
			m_bJustUnlockedWorld = false;

			
			m_iCurrentLevel = 0;
			m_fScore		= 0.0f;
			m_fWorldScore	= 0.0f;
			m_fWorldCoins	= 0.0f;
			m_iWorldKeys	= 0;
			m_fWorldMagic	= 0.0f;
			m_iWorldLives	= 0;
			m_iMoneySpentInWorld  = 0;
			m_iBallsLostInWorld   = 0;
			m_iBallsLostInLevel   = 0;
			m_iPickupsLostInLevel = 0;



			m_bInWorld			  = false;
			m_bOnSacredChildPath  = false;
			m_fBeforeLevelMagic   = 0.0f;
			m_iBeforeLevelKeys	  = 0;
        }


        public override void   Write(BinaryWriter i_writer)
        {
			base.Write(i_writer);

			i_writer.Write(m_iVersion);
			i_writer.Write(m_bOnIntro);
			i_writer.Write(m_bSeenMayorIntro);
			i_writer.Write(m_difficulty);
			i_writer.Write(m_iLives);
			i_writer.Write(m_iNbContinues);
			i_writer.Write(m_fMagic);
			i_writer.Write(m_iKeys);
			i_writer.Write(m_fCoins);
			i_writer.Write(m_iCurrentWorld);

			i_writer.Write(m_bHasMultiball);
			i_writer.Write(m_bHasLongWand);
			i_writer.Write(m_bHasMagnet);
			i_writer.Write(m_bHasStrongball);
			i_writer.Write(m_bHasSlowBall);			
			i_writer.Write(m_iRampartHP);
			i_writer.Write(m_bBigStar);

			// Scores and repair states are written with a length prefix. The three four-entry
			// arrays have no prefix and are written interleaved per index.
			i_writer.Write(m_iScores.Length);
			foreach (int i in m_iScores)
			{
				i_writer.Write(i);
			}

			i_writer.Write(m_repairStates.Length);
			foreach (bool i in m_repairStates)
			{
				i_writer.Write(i);
			}

			for(int i = 0 ; i < 4 ; ++i )
			{
				i_writer.Write(m_sacredChildSaved[i]);
				i_writer.Write(m_amuletPickedUp[i]);
				i_writer.Write(m_justSavedSacredChild[i]);
			}

			i_writer.Write(m_iUnlockedWorld);
			i_writer.Write(m_bJustUnlockedWorld);

			// These settings come from the input and audio singletons rather than from this
			// object.
			i_writer.Write(InputManager.Singleton.AllowRumble);
			i_writer.Write(m_iPaddleSpeed);


			i_writer.Write(AudioManager.Singleton.SoundVolume);
			i_writer.Write(AudioManager.Singleton.MusicVolume);

	
			
			i_writer.Write(m_iCurrentLevel);
			i_writer.Write(m_fScore);
			i_writer.Write(m_fWorldScore);
			i_writer.Write(m_fWorldCoins);
			i_writer.Write(m_iWorldKeys);
			i_writer.Write(m_fWorldMagic);		
			i_writer.Write(m_iMoneySpentInWorld);
			i_writer.Write(m_iBallsLostInWorld  );
			i_writer.Write(m_iBallsLostInLevel  );
			i_writer.Write(m_iPickupsLostInLevel);

			i_writer.Write(m_bInWorld);
			i_writer.Write(m_bOnSacredChildPath);
			i_writer.Write(m_fBeforeLevelMagic);
			i_writer.Write(m_iBeforeLevelKeys);
			i_writer.Write(m_iWorldLives);

		    // Read reads the string only under the same condition, so both sides must agree for
		    // the later fields to line up.
		    if (LeaderboardManagerBase.Singleton != null)
                i_writer.Write(LeaderboardManagerBase.Singleton.Username);

            AchievementManager.Singleton.Save(i_writer);

            i_writer.Write(LocManager.Singleton.CurrentLanguage);

			i_writer.Write(Renderer.Singleton.Fullscreen);
        }

        public override void   Read(BinaryReader i_reader)
        {
			base.Read(i_reader);

			m_iVersion          = i_reader.ReadInt32();

			m_bOnIntro		    = i_reader.ReadBoolean();
			m_bSeenMayorIntro   = i_reader.ReadBoolean();
			m_difficulty        = i_reader.ReadInt32();
			m_iLives            = i_reader.ReadInt32();
			m_iNbContinues      = i_reader.ReadInt32();
			m_fMagic            = i_reader.ReadSingle();
			m_iKeys             = i_reader.ReadInt32();
			m_fCoins	        = i_reader.ReadSingle();
			m_iCurrentWorld     = i_reader.ReadInt32();

			m_bHasMultiball     = i_reader.ReadBoolean();
			m_bHasLongWand      = i_reader.ReadBoolean();
			m_bHasMagnet	    = i_reader.ReadBoolean();
			m_bHasStrongball    = i_reader.ReadBoolean();
			m_bHasSlowBall      = i_reader.ReadBoolean();
			m_iRampartHP        = i_reader.ReadInt32();
			m_bBigStar          = i_reader.ReadBoolean();

			// The count comes from the file, and each value is stored at the same index in
			// m_iScores.
			int len = i_reader.ReadInt32();
			for (int i = 0; i < len; ++i)
			{
				m_iScores[i] = i_reader.ReadInt32();
			}

			len = i_reader.ReadInt32();
			for (int i = 0; i < len; ++i)
			{
				bool state = i_reader.ReadBoolean();				
				// Extra repair entries in the file are still read, so the stream stays aligned,
				// but they are dropped. If the file has fewer entries, the rest keep their current
				// values.
				if (m_repairStates.Length > i)
				    m_repairStates[i] = state;
			}

			for(int i = 0 ; i < 4 ; ++i )
			{
				m_sacredChildSaved[i]   = i_reader.ReadBoolean();
				m_amuletPickedUp[i]     = i_reader.ReadBoolean();
				m_justSavedSacredChild[i]  = i_reader.ReadBoolean(); 
			}

			m_iUnlockedWorld   = i_reader.ReadInt32();
			m_bJustUnlockedWorld = i_reader.ReadBoolean();

            // Loaded settings are applied straight to the singletons.
            InputManager.Singleton.AllowRumble  = i_reader.ReadBoolean();
			m_iPaddleSpeed   = i_reader.ReadInt32();

			AudioManager.Singleton.SoundVolume   = i_reader.ReadSingle();
			AudioManager.Singleton.MusicVolume  = i_reader.ReadSingle();
	    	        
			m_iCurrentLevel       = i_reader.ReadInt32();
			m_fScore	          = i_reader.ReadSingle();

			m_fWorldScore	      = i_reader.ReadSingle();
			// The stored world score is read only to advance the stream. After loading, it is
			// always zero.
			m_fWorldScore	      = 0.0f;

			m_fWorldCoins	      = i_reader.ReadSingle();
			m_iWorldKeys	      = i_reader.ReadInt32();
			m_fWorldMagic	      = i_reader.ReadSingle();			
			m_iMoneySpentInWorld  = i_reader.ReadInt32();
			m_iBallsLostInWorld   = i_reader.ReadInt32();
			m_iBallsLostInLevel   = i_reader.ReadInt32();
			m_iPickupsLostInLevel = i_reader.ReadInt32();

			m_bInWorld            = i_reader.ReadBoolean();
			m_bOnSacredChildPath  = i_reader.ReadBoolean();
			m_fBeforeLevelMagic   = i_reader.ReadSingle();
			m_iBeforeLevelKeys	  = i_reader.ReadInt32();
			m_iWorldLives         = i_reader.ReadInt32();

            if (LeaderboardManagerBase.Singleton != null)
                LeaderboardManagerBase.Singleton.Username = i_reader.ReadString();

            // Version 1 files end before the achievement and language data.
            if (m_iVersion >= 2)
            {
                AchievementManager.Singleton.Load(i_reader);

                LocManager.Singleton.CurrentLanguage = i_reader.ReadInt32();
            }

			if (m_iVersion >= 3)
            {
				bool fullscreen = i_reader.ReadBoolean();
				// The renderer is set only when the saved mode differs from its current setting.
				if (fullscreen != Renderer.Singleton.Fullscreen)
					Renderer.Singleton.Fullscreen = fullscreen;
			}
			// After loading, the object counts as current, so the next Write emits the full
			// version 3 layout.
			m_iVersion = SAVEGAME_CURRENTVERSION;
        }


    }
}
