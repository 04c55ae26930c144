/*
 * Streams a WAV file from the Content folder through a DynamicSoundEffectInstance, one second of
 * audio at a time. The constructor parses the RIFF and fmt headers, skips chunks until "data", and
 * records where the samples start and how many bytes they span. A single byte buffer is filled on
 * a background thread by FillBuffer. It reaches the sound instance through SubmitBuffer, either
 * straight from that thread or from the BufferNeeded event; a nonzero m_iBufferFillSize means
 * filled data is waiting to be submitted. Tick must run every frame: it restarts filling when the
 * queue runs low, stops a non-looping song at the end, and advances the fade-out and dimming, and
 * the volume heard is Volume times the current dim level.
 */
using System;
using System.IO;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Syriren.Engine.Audio
{
	public class Song
	{
		private const float SONG_FADE_OUT_DURATION = 0.5f; // in seconds
		private const float SONG_DIM_DURATION = 0.2f; // in seconds
		private const int SONG_MAX_READ_SIZE = 32767; // couldn't read file if more than 32767
		private const int SONG_BUFFER_DURATION = 1000; // in milliseconds
		/// <summary>
		/// Refilling starts once the instance has this many buffers or fewer queued, so a new chunk
		/// is prepared while the last one is still playing.
		/// </summary>
		private const int SONG_MIN_PREBUFFER_COUNT = 1;

		private FileStream m_fileStream;
		private DynamicSoundEffectInstance m_soundEffect;
		byte[] m_buffer;
		/// <summary>
		/// Bytes of m_buffer holding data not yet submitted; zero means the buffer is free to be
		/// refilled.
		/// </summary>
		int m_iBufferFillSize;
		int m_iBufferSize;
		/// <summary>
		/// m_iStartPos is the file offset of the first sample byte; m_iCurrentPos is the next byte
		/// to read, counted from m_iStartPos.
		/// </summary>
		int m_iStartPos;
		int m_iCurrentPos;
		int m_iDataSize;
		Boolean m_bLoop;

		Boolean m_bStopping;
		float m_fVolume = 1;
		/// <summary>
		/// Volume lost per second while fading out, set by Stop.
		/// </summary>
		float m_fFadeIncrement;

		float m_fDimVolume = 1;
		/// <summary>
		/// m_fCurrentDimVolume moves toward the m_fDimVolume target at m_fDimFadeIncrement per
		/// second.
		/// </summary>
		float m_fCurrentDimVolume = 1;
		float m_fDimFadeIncrement;

		/// <summary>
		/// Checked for ThreadState.Stopped before a new fill starts, so only one FillBuffer runs at
		/// a time.
		/// </summary>
		Thread m_fillBufferThread;

		public Song(String i_sFilename)
		{
			// Backslashes become forward slashes and ".wav" is appended; the stream stays open for
			// the object's lifetime and is closed in the finalizer.
			m_fileStream = new FileStream(Path.Combine(AppContext.BaseDirectory, "Content", i_sFilename.Replace('\\', '/') + ".wav"), FileMode.Open, FileAccess.Read);

			BinaryReader reader = new BinaryReader(m_fileStream);

			//RIFF header
			string signature = new string(reader.ReadChars(4));

			// The RIFF size and format tag are read only to move the stream forward.
			int riff_chunck_size = reader.ReadInt32();
			string format = new string(reader.ReadChars(4));

			//WAVE header
			string format_signature = new string(reader.ReadChars(4));
			int format_chunk_size = reader.ReadInt32();
			// The audio format, byte rate, block align and bits-per-sample fields are read and
			// discarded; only the channel count and sample rate are used.
			reader.ReadInt16();
			int channels = reader.ReadInt16();
			int sample_rate = reader.ReadInt32();
			reader.ReadInt32();
			reader.ReadInt16();
			reader.ReadInt16();

			// signal null header
			reader.ReadBytes(format_chunk_size - 16);

			//DATA header
			string data_signature = new string(reader.ReadChars(4));
			// Any chunk before "data" (matched case-insensitively) is skipped by reading its size
			// and then that many bytes.
			while (data_signature.ToLower() != "data")
			{
				reader.ReadBytes(reader.ReadInt32());
				data_signature = new string(reader.ReadChars(4));
			}
			m_iDataSize = reader.ReadInt32();
			// The position just after the data size field is the first sample byte, and later
			// reads seek relative to it.
			m_iStartPos = (int)reader.BaseStream.Position;
			m_iCurrentPos = 0;

			m_soundEffect = new DynamicSoundEffectInstance(sample_rate, (AudioChannels) channels);
			// One second of audio: at 44100 Hz stereo with 16-bit samples this is 44100 × 2 × 2 =
			// 176400 bytes.
			m_iBufferSize = m_soundEffect.GetSampleSizeInBytes(TimeSpan.FromMilliseconds(SONG_BUFFER_DURATION));
			m_buffer = new byte[m_iBufferSize];

			m_soundEffect.BufferNeeded += new EventHandler<EventArgs>(BufferNeededEvent);
		}

		~Song()
		{
			// destroy file steam
			m_fileStream?.Close();
		}

		#region Public methods
		public Boolean IsPlaying
		{
			get
			{
				// Reports false when the output volume is zero, so Tick also stops refilling while
				// the song is fully dimmed or faded out.
				return m_soundEffect.State == SoundState.Playing && m_soundEffect.Volume > 0;
			}
		}

		public Boolean IsStopping
		{
			get
			{
				return m_bStopping;
			}
		}

		public Boolean IsStopped
		{
			get
			{
				return m_soundEffect.State == SoundState.Stopped;
			}
		}

		public float Volume
		{
			get
			{
				return m_fVolume;
			}

			set
			{
				m_fVolume = value;
			}
		}

		public float DimVolume
		{
			get
			{
				return m_fDimVolume;
			}

			set
			{
				// The rate is set so the current dim level reaches the new target in
				// SONG_DIM_DURATION; going from 1 to 0.4 gives -3 per second, which takes 0.2 s.
				m_fDimFadeIncrement = (value - m_fCurrentDimVolume) / SONG_DIM_DURATION;
				m_fDimVolume = value;
			}
		}

		public void Tick(GameTime i_gameTime)
		{
			if (IsPlaying)
			{
				if (m_soundEffect.PendingBufferCount <= SONG_MIN_PREBUFFER_COUNT)
				{
					int remainingSize = m_iDataSize - m_iCurrentPos;
					// The song ends only when it is not looping, nothing is queued and every data
					// byte has been read.
					if (!m_bLoop && m_soundEffect.PendingBufferCount == 0 && remainingSize == 0)
					{
						// end
						m_soundEffect.Stop();
					}
					else if (m_iBufferFillSize == 0)
					{
						// buffering
						if (m_fillBufferThread == null || m_fillBufferThread.ThreadState == ThreadState.Stopped)
						{
							m_fillBufferThread = new Thread(FillBuffer);
							m_fillBufferThread.Start();
						}
						
					}
				}

			}

			UpdateVolume(i_gameTime);
		}

		public void Play(Boolean i_bLoop)
		{
			m_bLoop = i_bLoop;
			// A fresh start waits for any running fill and rewinds to the beginning; resuming from
			// pause, or calling Play during a fade-out, keeps the current position and cancels the
			// fade.
			if (m_soundEffect.State != SoundState.Paused && !m_bStopping)
			{
				m_fillBufferThread?.Join();
				m_iCurrentPos = 0;
				m_iBufferFillSize = 0;
			}

			m_bStopping = false;
			// A null GameTime applies Volume times the current dim level to the instance without
			// advancing either fade.
			UpdateVolume(null);

			m_soundEffect.Play();
		}

		public void Stop()
		{
			m_bStopping = true;
			// The rate brings the current Volume to zero in SONG_FADE_OUT_DURATION; from 0.8 it is
			// 1.6 per second.
			m_fFadeIncrement = Volume / SONG_FADE_OUT_DURATION;
		}

		public void UpdateVolume(GameTime i_gameTime)
		{
			if(i_gameTime != null)
			{
				if (m_bStopping)
				{
					Volume = SyrirenMath.ClampValue(Volume - m_fFadeIncrement * (float)i_gameTime.ElapsedGameTime.TotalSeconds, 0, Volume);
					if (Volume <= 0)
					{
						// Once silent, playback stops, any running fill finishes, and the position
						// rewinds, so the next Play starts from the beginning.
						m_soundEffect.Stop();
						m_fillBufferThread?.Join();
						m_iCurrentPos = 0;
						m_iBufferFillSize = 0;
					}
				}

				if (DimVolume != m_fCurrentDimVolume)
				{
					// The clamp bounds depend on the direction so the level cannot overshoot the
					// target: a rise is capped at DimVolume and a fall is floored at it. From 1
					// toward 0.4 at -3 per second, a 0.1 s frame gives 0.7.
					m_fCurrentDimVolume = SyrirenMath.ClampValue(m_fCurrentDimVolume + m_fDimFadeIncrement * (float)i_gameTime.ElapsedGameTime.TotalSeconds, 
																Math.Sign(m_fDimFadeIncrement) >= 0 ? 0 : DimVolume, 
																Math.Sign(m_fDimFadeIncrement) >= 0 ? DimVolume : 1);
				}
			}

			m_soundEffect.Volume = Volume * m_fCurrentDimVolume;
		}
		#endregion

		/// <summary>
		/// Reads up to one buffer from the current position. When looping and the data ends
		/// mid-buffer, the rest is filled from the start: with a 176400-byte buffer and 100000
		/// bytes left, 76400 bytes come from the start and the position wraps to 76400.
		/// </summary>
		private void FillBuffer()
		{
			// update current pos
			int remainingSize = m_iDataSize - m_iCurrentPos;
			int readSize = Math.Min(m_iBufferSize, remainingSize);
			ReadFile(0, readSize, m_iCurrentPos + m_iStartPos);
			if (readSize < m_iBufferSize && m_bLoop)
			{
				int remainingBuffer = m_iBufferSize - readSize;
				ReadFile(readSize, remainingBuffer, m_iStartPos);
				readSize = m_iBufferSize;
			}
			m_iCurrentPos += readSize;
			if (m_iCurrentPos > m_iDataSize)
			{
				m_iCurrentPos -= m_iDataSize;
			}
			m_iBufferFillSize = readSize;

			// Submits right away only while the queue is low; otherwise the filled buffer waits
			// for the next BufferNeeded event.
			if (m_soundEffect.State != SoundState.Stopped && m_soundEffect.PendingBufferCount <= SONG_MIN_PREBUFFER_COUNT)
			{
				SubmitBuffer();
			}
		}

		/// <summary>
		/// Seeks to i_streamPos and copies i_readSize bytes into m_buffer at i_bufferPos, in reads
		/// of at most SONG_MAX_READ_SIZE bytes.
		/// </summary>
		private void ReadFile(int i_bufferPos, int i_readSize, int i_streamPos)
		{
			m_fileStream.Position = i_streamPos;
			int readSize = 0;
			while (readSize < i_readSize)
			{
				int count = m_fileStream.Read(m_buffer, i_bufferPos + readSize, Math.Min(i_readSize - readSize, SONG_MAX_READ_SIZE));
				readSize += count;
			}
		}

		 /// <summary>
		 /// Raised by the sound instance when it needs more data. It submits the prepared buffer
		 /// and starts filling the next one; if a fill is still running, FillBuffer submits its
		 /// result itself.
		 /// </summary>
		 void BufferNeededEvent(object sender, EventArgs e)
		{

			int remainingSize = m_iDataSize - m_iCurrentPos;

			if (m_bLoop || remainingSize != 0)
			{
				if (m_fillBufferThread == null || m_fillBufferThread.ThreadState == ThreadState.Stopped)
				{
					SubmitBuffer();
					
					m_fillBufferThread = new Thread(FillBuffer);
					m_fillBufferThread.Start();
				}
			}
		}

		private void SubmitBuffer()
		{
			// An empty buffer is never submitted; resetting the size to zero marks the buffer free
			// for the next fill.
			if (m_iBufferFillSize > 0)
			{
				m_soundEffect.SubmitBuffer(m_buffer, 0, m_iBufferFillSize);
                m_iBufferFillSize = 0;
			}
		}
	}


}
