/*
 * Converts cue and listener positions to camera-relative coordinates through the world before
 * passing them to the base sound system. It also adds one volume control shared by the "Default"
 * and "Music" categories, with timed fades driven by a fader that Update advances. Load must run
 * before SetVolume, Stop or a fade, because Load fetches those categories.
 */
using TorlaVex;
using TorlaVex.Audio;
using TorlaVex.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Crawlers.Audio
{
	class CrawlersSoundSystem : SoundSystem
	{
		AudioCategory defaultCategory;
		AudioCategory musicCategory;

		GameWorld world;

		STFader volumeFader;

		public CrawlersSoundSystem(GameWorld world)
			: base(world)
		{
			this.world = world;

			volumeFader = new STFader();
		}

		public override void Load(string settingsFile, string soundBankFilename, string waveBankFilename)
		{
			base.Load(settingsFile, soundBankFilename, waveBankFilename);

			defaultCategory = engine.GetCategory("Default");
			musicCategory = engine.GetCategory("Music");
		}

		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			if (volumeFader.Active)
			{
				volumeFader.Update(timeStep);

				// While a fade runs, the fader's current value is pushed to both categories each
				// frame; when the fader goes inactive the last value set stays in place.
				SetVolume(volumeFader.FadeValue);
			}
		}

		public override void PlayCue(ref Cue cue, Vector3 position)
		{
			// Vector3 is a struct passed by value, so this conversion changes only the local copy
			// and the caller's vector is untouched.
			world.GetCameraRelativePosition(ref position);

			base.PlayCue(ref cue, position);
		}

		public override void UpdateCue(Cue cue, Vector3 position)
		{
			world.GetCameraRelativePosition(ref position);

			base.UpdateCue(cue, position);
		}

		public override void SetListenerLocation(Vector3 position, Vector3 up)
		{
			world.GetCameraRelativePosition(ref position);

			base.SetListenerLocation(position, up);
		}

		public void SetVolume(float volume)
		{
			defaultCategory.SetVolume(volume);
			musicCategory.SetVolume(volume);
		}

		public void Stop()
		{
			defaultCategory.Stop(AudioStopOptions.AsAuthored);
			musicCategory.Stop(AudioStopOptions.AsAuthored);
		}

		public void FadeVolumeDown(float fadeTime)
		{
			volumeFader.FadeDownTime = fadeTime;
			volumeFader.StartFadeDown();

			// Applied at once so the fade's starting value takes effect before the next Update.
			SetVolume(volumeFader.FadeValue);
		}

		public void FadeVolumeUp(float fadeTime)
		{
			volumeFader.FadeUpTime = fadeTime;
			volumeFader.StartFadeUp(false);

			SetVolume(volumeFader.FadeValue);
		}
	}
}
