// Stand-in for the proprietary audio engine's player (MusicStudio.Interop.Player): there is no
// sound card, so it plays silently in real time: a background thread pulls from the AudioSource
// the samples due since its last turn, drops them, and reports the position every 40 ms.
using System.Diagnostics;
using System.Threading;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Interfaces;

namespace MusicStudio.Interop
{
    public class Player : global::System.IDisposable
    {
        /// <summary>
        /// Stop is also the state at the end of the source.
        /// </summary>
        public enum PlayerState
        {
            Stop = 0,
            Play = 1,
            Pause = 2,
            PLS_RECORD = 3
        }

        public delegate bool PositionHandler(double duration, double position, PlayerState state);

        /// <summary>
        /// Raised from the player's thread while playing and on each change of state.
        /// </summary>
        public event PositionHandler Position;

        private readonly object m_lock = new object();
        private readonly AudioSource m_source;
        private PlayerState m_state = PlayerState.Stop;
        private volatile bool m_bDisposed = false;

        public Player(AudioSource source)
        {
            m_source = source;
            Volume = 1.0;
            new Thread(Run) { IsBackground = true, Name = "Player" }.Start();
        }

        public PlayerState State
        {
            get { return m_state; }
        }

        public double Volume { get; set; }

        public void Play()
        {
            lock (m_lock)
            {
                if (m_source.IsAtEnd)
                    m_source.Position = 0;
                m_state = PlayerState.Play;
            }
        }

        /// <summary>
        /// Pauses while playing, resumes while paused.
        /// </summary>
        public void Pause()
        {
            lock (m_lock)
            {
                if (m_state == PlayerState.Play)
                    m_state = PlayerState.Pause;
                else if (m_state == PlayerState.Pause)
                    m_state = PlayerState.Play;
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                m_state = PlayerState.Stop;
                m_source.Position = 0;
            }
        }

        public void Seek(double seconds)
        {
            lock (m_lock)
                m_source.Position = seconds;
        }

        /// <summary>
        /// No track command exists for this player, so there is nothing to process.
        /// </summary>
        public void ProcessCommand(ITrackCommand command)
        {
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_state = PlayerState.Stop;
                m_bDisposed = true;
            }
        }

        private void Run()
        {
            PlayerState reported = PlayerState.Stop;
            Stopwatch clock = Stopwatch.StartNew();
            while (!m_bDisposed)
            {
                Thread.Sleep(40);
                double elapsed = clock.Elapsed.TotalSeconds;
                clock.Restart();

                PlayerState state;
                double position, duration;
                lock (m_lock)
                {
                    if (m_bDisposed)
                        break;
                    if (m_state == PlayerState.Play)
                    {
                        byte[] due = new byte[(int)(elapsed * m_source.BytesPerSecond)];
                        if (m_source.Read(due) == 0 && m_source.IsAtEnd)
                            m_state = PlayerState.Stop;
                    }
                    state = m_state;
                    position = m_source.Position;
                    duration = m_source.Duration;
                }

                PositionHandler handler = Position;
                if ((state == PlayerState.Play || state != reported) && handler != null)
                    handler(duration, position, state);
                reported = state;
            }
        }
    }
}
