/*
 * Wraps an XACT audio engine, sound bank and wave bank, and hands out cues from the bank by name.
 * Every cue it hands out is kept in a list so the stop, pause and resume calls can reach all of
 * them. Load must run first: it builds the engine, banks, listener, shared emitter and lock, and
 * it is the only place Enabled becomes true. RemoveCue does not dispose a cue at once; it queues
 * the cue under the lock, and the next Update or Unload disposes it and drops it from the list.
 * Update is meant to run once per frame so the engine advances and the queue drains.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using TorlaVex;
using TorlaVex.Misc;

namespace TorlaVex.Audio
{
    public class SoundSystem
    {
        #region Variables

        protected STGame game;
        protected AudioEngine engine;
        protected SoundBank soundBank;
        protected WaveBank waveBank;
        protected AudioListener listener;
        protected AudioEmitter emitter;

        /// <summary>
        /// Cues waiting to be disposed. RemoveCue fills this list and RemoveRequestedCues empties
        /// it, both while holding cueLock.
        /// </summary>
        private List<Cue> cuesToRemove = new List<Cue>();
        protected LinkedList<Cue> cues = new LinkedList<Cue>();

        private ThreadLock cueLock;

        #endregion

        #region Initialization

        public SoundSystem(STGame game)
        {
            this.game = game;
        }

        public virtual void Load(string settingsFile,
            string soundBankFilename, string waveBankFilename)
        {
            engine = new AudioEngine(settingsFile);
            soundBank = new SoundBank(engine, soundBankFilename);
            waveBank = new WaveBank(engine, waveBankFilename);

            listener = new AudioListener();
            emitter = new AudioEmitter();

            cueLock = new ThreadLock();

            // Until this runs, Enabled stays false, so Update, both PlayCue overloads and
            // UpdateCue return without doing anything.
            this.Enabled = true;
        }

        public virtual void Unload()
        {
            // Before Load, engine is null and this does nothing.
            if (engine != null)
            {
                // Queued cues are disposed before the engine and banks that created them.
                RemoveRequestedCues();

                engine.Dispose();
                soundBank.Dispose();
                waveBank.Dispose();
            }
        }

        public virtual void Update(float timeStep)
        {
            if (!Enabled)
                return;

            if (engine != null)
            {
                engine.Update();
                // Runs after engine.Update, so cues removed during the frame are disposed here
                // rather than when RemoveCue was called.
                RemoveRequestedCues();
            }
        }

        #endregion

        #region Cues

        private void RemoveRequestedCues()
        {
            try
            {
                cueLock.Lock();

                for (int index = 0; index < cuesToRemove.Count; index++)
                {
                    Cue cue = cuesToRemove[index];
                    // Disposing and unlinking together keep the live list free of disposed cues
                    // that the bulk stop, pause and resume loops would otherwise touch.
                    cue.Dispose();
                    cues.Remove(cue);
                }

                cuesToRemove.Clear();

                cueLock.Unlock();
            }
            catch (System.Exception)
            {
            }
        }

        public Cue GetCue(string name)
        {
            Cue cue = soundBank.GetCue(name);
            cues.AddLast(cue);
            return cue;
        }

        public void RemoveCue(Cue cue)
        {
            cueLock.Lock();
            cuesToRemove.Add(cue);
            cueLock.Unlock();
        }

        public void RemoveAllCues()
        {
            cueLock.Lock();
            foreach (Cue cue in cues)
                RemoveCue(cue);
            cueLock.Unlock();
        }

        /// <summary>
        /// Always retires the passed cue and plays a fresh cue of the same name. The new cue is
        /// written back through ref, so the caller must keep using the returned reference.
        /// Exceptions from Play are swallowed.
        /// </summary>
        public void PlayCue(ref Cue cue)
        {
            if (!Enabled)
                return;

            RemoveCue(cue);

            cue = GetCue(cue.Name);

            try
            {
                cue.Play();
            }
            catch (System.Exception)
            {
            }
        }

        public virtual void PlayCue(ref Cue cue, Vector3 position)
        {
            if (!Enabled)
                return;

            // A cue that is playing or already stopped is swapped for a fresh one; any other cue,
            // such as a paused one, is reused as is. The single | evaluates both properties.
            if (cue.IsPlaying | cue.IsStopped)
            {
                RemoveCue(cue);
                cue = GetCue(cue.Name);
            }

            // The one shared emitter is moved here and applied before playing, so every 3D call
            // sets its own position and the emitter keeps whichever was set last.
            emitter.Position = position;
            cue.Apply3D(listener, emitter);

            try
            {
                cue.Play();
            }
            catch (System.Exception)
            {
            }
        }

        public void StopCue(Cue cue)
        {
            if (cue != null)
                cue.Stop(AudioStopOptions.AsAuthored);
        }

        public void StopAllCues()
        {
            foreach (Cue cue in cues)
                cue.Stop(AudioStopOptions.AsAuthored);
        }

        public void StopAllCuesImmediately()
        {
            foreach (Cue cue in cues)
                cue.Stop(AudioStopOptions.Immediate);
        }

        /// <summary>
        /// Each Pause is guarded on its own, so one cue that throws does not stop the rest from
        /// pausing.
        /// </summary>
        public void PauseAllCues()
        {
            foreach (Cue cue in cues)
                try
                {
                    cue.Pause();
                }
                catch (Exception)
                {
                }
        }

        public void ResumeAllCues()
        {
            foreach (Cue cue in cues)
                if (cue.IsPaused)
                    cue.Resume();
        }

        /// <summary>
        /// Re-applies 3D positioning to a cue through the same shared emitter that PlayCue uses.
        /// </summary>
        public virtual void UpdateCue(Cue cue, Vector3 position)
        {
            if (!Enabled)
                return;

            emitter.Position = position;
            cue.Apply3D(listener, emitter);
        }

        #endregion

        #region Listener

        public virtual void SetListenerLocation(Vector3 position, Vector3 up)
        {
            listener.Up = up;
            listener.Position = position;
        }

        #endregion            

        #region Properties

        public bool Enabled
        {
            get;
            set;
        }

        public AudioListener Listener
        {
            get { return this.listener; }
        }

        public AudioEmitter Emitter
        {
            get { return this.emitter; }
        }

        #endregion
    }
}
