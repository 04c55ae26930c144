/*
 * Keeps one process-wide audio state, created lazily by Singleton, that loads a fixed list of
 * sound effects and streams one current music track. Init must run before PlaySound, because
 * sounds are addressed by their index in that list. Tick must be called every frame: it disposes
 * finished effect instances, advances the current Song, and advances the songs still fading out
 * until they stop. Changing track moves the current song into the fading list and starts the new
 * one, so the two overlap while the old one fades. Any exception traced back to missing audio
 * hardware or a missing native library turns the manager permanently silent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Syriren.Engine.Context;
using Syriren.System.Utilities;

namespace Syriren.Engine.Audio
{
    /// <summary>
    /// Sound effects (one SoundEffect per entry of the sound list, played by index) and streamed music (Song).
    /// Without audio hardware (no OpenAL, no device) it goes silent: every call does nothing.
    /// </summary>
    public class AudioManager
    {
        private const float AUDIO_DEFAULT_VOLUME = 1.0f;

        /// <summary>
        /// Set by the private constructor, so the first read of Singleton creates the only
        /// instance.
        /// </summary>
        static AudioManager ms_singleton;

        /// <summary>
        /// Indexed by sound id and parallel to the list given to Init; entries that failed to load
        /// stay null.
        /// </summary>
        SoundEffect[] m_sounds = new SoundEffect[0];
        /// <summary>
        /// Live instances are kept so that volume, pause, resume and stop reach them; Tick disposes
        /// and removes them once stopped.
        /// </summary>
        List<SoundEffectInstance> m_soundInstances = new List<SoundEffectInstance>();

        Song m_music;
        /// <summary>
        /// Name passed to the last successful PlayMusic; it is compared with the next request to
        /// tell a replay from a track change.
        /// </summary>
        string m_sMusicName;
        /// <summary>
        /// Songs that were replaced and are still fading; Tick keeps advancing them until IsStopped
        /// is true.
        /// </summary>
        List<Song> m_fadingMusic = new List<Song>();

        float m_fSoundVolume = AUDIO_DEFAULT_VOLUME;
        float m_fMusicVolume = AUDIO_DEFAULT_VOLUME;
        float m_fMusicDimVolume = 1.0f;

        /// <summary>
        /// Set by GoSilent and never set back to false in this class.
        /// </summary>
        bool m_bSilent;

        AudioManager()
        {
            ms_singleton = this;
        }

        public static AudioManager Singleton
        {
            get
            {
                if (ms_singleton == null)
                    new AudioManager();
                return ms_singleton;
            }
        }

        #region Init / Tick
        /// <summary>
        /// Loads one SoundEffect per asset path; PlaySound(i) plays the i-th.
        /// </summary>
        public void Init(string[] i_soundList)
        {
            // A null list gives an empty table, so every later PlaySound id is out of range and
            // ignored.
            m_sounds = new SoundEffect[i_soundList != null ? i_soundList.Length : 0];
            // Testing m_bSilent in the loop condition stops loading as soon as one sound reports
            // missing hardware; the remaining entries stay null.
            for (int i = 0; i < m_sounds.Length && !m_bSilent; i++)
            {
                try
                {
                    m_sounds[i] = ContextManager.Singleton().LoadContent<SoundEffect>(i_soundList[i]);
                }
                catch (Exception e)
                {
                    if (IsNoAudioHardware(e))
                    {
                        GoSilent();
                    }
                    else
                    {
                        // Any other load failure is only logged, leaving that slot null so
                        // PlaySound skips it.
                        Trace.WriteLine("AudioManager: cannot load sound " + i_soundList[i] + ": " + e.Message);
                    }
                }
            }
        }

        public void Tick(GameTime i_gameTime)
        {
            if (m_bSilent)
                return;

            // Walks backwards so that RemoveAt does not shift an element that has not been visited
            // yet.
            for (int i = m_soundInstances.Count - 1; i >= 0; i--)
            {
                if (m_soundInstances[i].State == SoundState.Stopped)
                {
                    m_soundInstances[i].Dispose();
                    m_soundInstances.RemoveAt(i);
                }
            }

            if (m_music != null)
            {
                // The Song needs this tick to advance its own volume fades.
                m_music.Tick(i_gameTime);
            }

            for (int i = m_fadingMusic.Count - 1; i >= 0; i--)
            {
                m_fadingMusic[i].Tick(i_gameTime);
                if (m_fadingMusic[i].IsStopped)
                {
                    m_fadingMusic.RemoveAt(i);
                }
            }
        }
        #endregion

        #region Sounds
        public void PlaySound(int i_soundId)
        {
            // Out-of-range ids, unloaded slots and silent mode all return without playing.
            if (m_bSilent || i_soundId < 0 || i_soundId >= m_sounds.Length || m_sounds[i_soundId] == null)
                return;

            try
            {
                SoundEffectInstance instance = m_sounds[i_soundId].CreateInstance();
                // The current SoundVolume is copied onto the instance when it is created; later
                // changes reach it through the SoundVolume setter.
                instance.Volume = m_fSoundVolume;
                instance.Play();
                m_soundInstances.Add(instance);
            }
            catch (InstancePlayLimitException)
            {
                // too many sounds at once: this one is dropped
            }
            catch (Exception e)
            {
                // Only hardware-related failures are absorbed; anything else is rethrown to the
                // caller.
                if (!IsNoAudioHardware(e))
                    throw;
                GoSilent();
            }
        }

        public void PauseAllSounds()
        {
            foreach (SoundEffectInstance instance in m_soundInstances)
            {
                if (instance.State == SoundState.Playing)
                    instance.Pause();
            }
        }

        public void ResumeAllSounds()
        {
            foreach (SoundEffectInstance instance in m_soundInstances)
            {
                if (instance.State == SoundState.Paused)
                    instance.Resume();
            }
        }

        /// <summary>
        /// Stops the sound effects (the music goes on: PlayMusic("") stops it).
        /// </summary>
        public void StopAllSounds(bool i_bImmediate)
        {
            foreach (SoundEffectInstance instance in m_soundInstances)
            {
                // Stopped instances stay in the list until the next Tick sees their Stopped state
                // and disposes them.
                instance.Stop(i_bImmediate);
            }
        }

        public float SoundVolume
        {
            get { return m_fSoundVolume; }
            set
            {
                // Clamped to 0..1, so for example 1.5 is stored as 1.0, then pushed to every live
                // instance.
                m_fSoundVolume = MathHelper.Clamp(value, 0.0f, 1.0f);
                foreach (SoundEffectInstance instance in m_soundInstances)
                {
                    instance.Volume = m_fSoundVolume;
                }
            }
        }
        #endregion

        #region Music
        /// <summary>
        /// Streams Content/i_sMusic.wav (e.g. "Audio\\Music\\BGM_Title"); "" fades the music out.
        /// The music already playing goes on; a music fading out or finished starts again.
        /// </summary>
        public void PlayMusic(string i_sMusic, bool i_bLoop)
        {
            if (m_bSilent)
                return;

            if (string.IsNullOrEmpty(i_sMusic))
            {
                // Calling Stop on a song that is already stopping is avoided, so an empty request
                // repeated every frame does not restart its fade.
                if (m_music != null && !m_music.IsStopping)
                    m_music.Stop();
                return;
            }

            // Asking again for the current track never restarts it while it is playing; only a
            // stopping or stopped song is played again, with the current volume and dim restored
            // first.
            if (m_music != null && m_sMusicName == i_sMusic)
            {
                if (m_music.IsStopping || m_music.IsStopped)
                {
                    m_music.Volume = m_fMusicVolume;
                    m_music.DimVolume = m_fMusicDimVolume;
                    m_music.Play(i_bLoop);
                }
                return;
            }

            if (m_music != null)
            {
                // The outgoing song is stopped if needed and kept in the fading list, so its fade
                // continues while the new track starts.
                if (!m_music.IsStopping)
                    m_music.Stop();
                m_fadingMusic.Add(m_music);
                m_music = null;
                m_sMusicName = null;
            }

            try
            {
                // On failure m_music and m_sMusicName are already null, so the next request for
                // any name, even the same one, tries again.
                m_music = new Song(i_sMusic);
            }
            catch (Exception e)
            {
                if (IsNoAudioHardware(e))
                    GoSilent();
                else
                    Trace.WriteLine("AudioManager: cannot play music " + i_sMusic + ": " + e.Message);
                return;
            }

            m_sMusicName = i_sMusic;
            m_music.Volume = m_fMusicVolume;
            m_music.DimVolume = m_fMusicDimVolume;
            m_music.Play(i_bLoop);
        }

        public bool IsMusicPlaying
        {
            get { return m_music != null && m_music.IsPlaying; }
        }

        public float MusicVolume
        {
            get { return m_fMusicVolume; }
            set
            {
                m_fMusicVolume = MathHelper.Clamp(value, 0.0f, 1.0f);
                // A song that is fading out keeps its own volume; the new value is applied to the
                // next song started.
                if (m_music != null && !m_music.IsStopping)
                    m_music.Volume = m_fMusicVolume;
            }
        }

        /// <summary>
        /// Factor applied on top of MusicVolume (dimmed indoors and in the pause menu), faded in by the Song.
        /// </summary>
        public float MusicDimVolume
        {
            get { return m_fMusicDimVolume; }
            set
            {
                m_fMusicDimVolume = MathHelper.Clamp(value, 0.0f, 1.0f);
                // Unlike MusicVolume, the dim factor is applied to the song even while it is
                // stopping.
                if (m_music != null)
                    m_music.DimVolume = m_fMusicDimVolume;
            }
        }
        #endregion

        #region Silent mode
        private static bool IsNoAudioHardware(Exception i_exception)
        {
            // Follows the InnerException chain, so the hardware error is found even when content
            // loading wraps it in another exception.
            for (Exception e = i_exception; e != null; e = e.InnerException)
            {
                if (e is NoAudioHardwareException || e is DllNotFoundException)
                    return true;
            }
            return false;
        }

        private void GoSilent()
        {
            // The message is logged only on the first switch to silent mode.
            if (!m_bSilent)
            {
                Trace.WriteLine("AudioManager: no audio hardware, the game is silent");
            }
            m_bSilent = true;
            // Emptying the table and the lists makes every later call fall through: PlaySound
            // finds no id in range, and the pause, resume and stop loops find no instances.
            m_sounds = new SoundEffect[0];
            m_soundInstances.Clear();
            m_music = null;
            m_sMusicName = null;
            m_fadingMusic.Clear();
        }
        #endregion
    }
}
