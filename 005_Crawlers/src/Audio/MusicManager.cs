/*
 * Plays three layered music cues, each alternating between a random silent gap and a random play
 * period, with a fade-in when it starts and a fade-out when it stops. MusicManager creates the
 * tracks and their duration ranges in Initialise, which must run before Update or FadeDownAll.
 * Update is forwarded to the tracks only while both its own Enabled flag and the sound system's
 * are on. Each MusicTrack counts down timeUntilPlay while its cue is idle, then plays it with a
 * 2-unit fade-up. It then counts down playTime and starts a 1-unit fade-down, stopping the cue
 * once the fader reaches zero.
 */
using Microsoft.Xna.Framework.Audio;
using TorlaVex;
using TorlaVex.Misc;

namespace Crawlers.Audio
{
    internal class MusicManager
    {
        private GameWorld world;

        private MusicTrack musicBassLine;
        private MusicTrack musicStrings;
        private MusicTrack musicDrone;

        /// <summary>
        /// Enable / Disable in game music
        /// </summary>
        public bool Enabled { get; set; }

        //-------------------------------------------------------------------------------
        public MusicManager(GameWorld world)
        {
            this.world = world;
            // Music is on by default. While it is off, Update returns early, so track timers and
            // fades pause rather than advance.
            Enabled = true;
        }

        //-------------------------------------------------------------------------------
        public void Initialise()
        {
            musicBassLine = new MusicTrack("SeekingLight_BassLine", world.SoundSystem);
            musicStrings = new MusicTrack("SeekingLight_Strings", world.SoundSystem);
            musicDrone = new MusicTrack("SeekingLight_Drone", world.SoundSystem);

            //Set-up durations
            musicBassLine.SilentTimeMin = 15.0f;
            // The ranges are in the same units as the timeStep passed to Update; here the bass
            // line's silent gap is drawn between 15 and 30.
            musicBassLine.SilentTimeMax = 30.0f;
            musicBassLine.PlayTimeMin = 20.0f;
            musicBassLine.PlayTimeMax = 40.0f;
            // Initialise must follow the range setup because it draws the first silent gap from
            // SilentTimeMin and SilentTimeMax.
            musicBassLine.Initialise();
   
            musicStrings.SilentTimeMin = 15.0f;
            musicStrings.SilentTimeMax = 45.0f;
            musicStrings.PlayTimeMin = 20.0f;
            musicStrings.PlayTimeMax = 40.0f;
            musicStrings.Initialise();

            musicDrone.SilentTimeMin = 15.0f;
            musicDrone.SilentTimeMax = 45.0f;
            musicDrone.PlayTimeMin = 20.0f;
            musicDrone.PlayTimeMax = 40.0f;
            musicDrone.Initialise();           
        }

        //-------------------------------------------------------------------------------
        public void Update(float timeStep)
        {
            if (!world.SoundSystem.Enabled || !Enabled)
                return;

            musicBassLine.Update(timeStep);
            musicStrings.Update(timeStep);
            musicDrone.Update(timeStep);
        }

        //-------------------------------------------------------------------------------
        public void FadeDownAll()
        {
            // Each track gets a 1-unit fade-down and has Active cleared, so none restarts. The
            // fades still finish because MusicTrack.Update advances the fader before it checks
            // Active. That only happens while Update keeps being called with music enabled.
            musicBassLine.FadeDownVolume(1.0f);
            musicStrings.FadeDownVolume(1.0f);
            musicDrone.FadeDownVolume(1.0f);

            musicBassLine.Active = false;
            musicStrings.Active = false;
            musicDrone.Active = false;
        }

        //-------------------------------------------------------------------------------
        //Class for individual tracks
        private class MusicTrack
        {
            /// <summary>
            /// Name of the cue variable that SetVolume writes; the cue's loudness is controlled
            /// only through this variable.
            /// </summary>
            private const string CUE_VAR_VOLUME = "CueVolume";

            //The duration between plays
            private float timeUntilPlay;
            /// <summary>
            /// Countdown of the current play period. It is drawn when the cue starts and reduced
            /// only while the cue is playing.
            /// </summary>
            private float playTime;

            //Cue
            private string cueName;
            private Cue cue;

            //STEngine objects 
            private CrawlersSoundSystem soundSystem;
            private STFader volumeFader;

            //Should this track be played
            public bool Active { get; set; }

            //The time between plays
            public float PlayTimeMax { get; set; }
            public float PlayTimeMin { get; set; }
            public float SilentTimeMax { get; set; }
            public float SilentTimeMin { get; set; }

            //---------------------------------------------------------------------------
            public MusicTrack(string cueName, CrawlersSoundSystem soundSystem)
            {
                this.cueName = cueName;
                this.soundSystem = soundSystem;

                // The cue is fetched once. Play later passes it by ref, so PlayCue can assign a
                // different Cue to this field.
                cue = soundSystem.GetCue(cueName);
                volumeFader = new STFader();
            }

            //---------------------------------------------------------------------------
            ~MusicTrack()
            {
                // The finalizer returns the cue to the sound system when the track is garbage
                // collected, not at any fixed point in play.
                soundSystem.RemoveCue(cue);
            }

            //---------------------------------------------------------------------------
            public void Initialise()
            {
                //Setup the initial time
                timeUntilPlay = STMaths.RandomFloat(SilentTimeMin, SilentTimeMax);
                // The first gap is random within the silent range, so the three tracks usually
                // enter at different times.
                Active = true;
            }

            //---------------------------------------------------------------------------
            public void Update(float timeStep)
            {
                // The fader is advanced before the Active check so that fades started by
                // FadeDownAll complete on inactive tracks too. When the fade reaches zero, the cue
                // is stopped and the frame ends without touching the play timers.
                if (volumeFader.Active)
                {
                    volumeFader.Update(timeStep);
                    SetVolume(volumeFader.FadeValue);

                    if (volumeFader.FadeValue == 0.0f)
                    {
                        soundSystem.StopCue(cue);
                        return;
                    }
                }

                if (!Active)
                    return;

                // While the cue is idle, the silent gap counts down. While it plays, the play
                // period counts down.
                if (!cue.IsPlaying)
                {
                    timeUntilPlay -= timeStep;

                    //Play the cue
                    if (timeUntilPlay <= 0.0f)
                    {
                        Play();

                        // A fade-up starts only if no fade is running and the fader is not already
                        // in its FadeUp phase.
                        if (!volumeFader.Active && volumeFader.Phase != STFader.FadePhase.FadeUp)
                        {
                            FadeUpVolume(2.0f);
                        }

                        playTime = STMaths.RandomFloat(PlayTimeMin, PlayTimeMax);
                    }
                }
                else
                {
                    playTime -= timeStep;

                    if (playTime <= 0.0f)
                    {
                        // Example: playTime 0.1 with timeStep 0.5 becomes -0.4, so a 1-unit
                        // fade-down starts and a gap is drawn. The cue keeps playing until that
                        // fade reaches zero. Until then, timeUntilPlay is redrawn each frame, and
                        // the fade is not restarted because the fader is active.
                        if (!volumeFader.Active && volumeFader.Phase != STFader.FadePhase.FadeDown)
                        {
                            FadeDownVolume(1.0f);
                        }

                        //Now wait until the next time
                        timeUntilPlay = STMaths.RandomFloat(SilentTimeMin, SilentTimeMax);
                    }
                }
            }

            //---------------------------------------------------------------------------
            public void Play()
            {
                soundSystem.PlayCue(ref cue);
            }

            //---------------------------------------------------------------------------
            public void FadeDownVolume(float fadeTime)
            {
                volumeFader.FadeDownTime = fadeTime;
                volumeFader.StartFadeDown();
                // The volume is applied at once, so the cue takes the fader's starting value
                // before the next Update.
                SetVolume(volumeFader.FadeValue);
            }

            //---------------------------------------------------------------------------
            public void FadeUpVolume(float fadeTime)
            {
                volumeFader.FadeUpTime = fadeTime;
                volumeFader.StartFadeUp(false);
                SetVolume(volumeFader.FadeValue);
            }

            //---------------------------------------------------------------------------
            private void SetVolume(float volume)
            {
                //NOTE: The Cues are set-up so that volume is 0-100. Can't seem to manipulate linear volume of Cue :(
                cue.SetVariable(CUE_VAR_VOLUME, volume * 100.0f);
            }
        }
    }
}
