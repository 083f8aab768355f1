/*
 * Drives the audio mixer from the model's three volume settings and plays effects on game events.
 * Start reads each channel's starting level, then subscribes SetVolume so every model change
 * reaches the mixer as a decibel offset from that level. ToggleMute works only through the model:
 * it saves and zeroes the volumes when an ad starts, and restores them when the ad finishes,
 * rewards or fails.
 */
using UniRx;
using Debug = UnityEngine.Debug;

namespace AdComm
{
	using Adic;
	using FullInspector;
	using Platforms;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Audio;

	public class AudioController : BaseBehavior
	{
		public AudioSource Aud_BackgroundMusic;
		public AudioSource Aud_Sfx;

		[NotSerialized]
		public bool IsMuted { get; private set; }

		public AudioMixer	Mixer;

		//Audio clips channel and their default values set at the Audio mixer
		private float defaultMasterVolume;
		private float defaultMusicVolume;
		private float defaultSfxVolume;

		private float unmutedMasterVolume;
		private float unmutedMusicVolume;
		private float unmutedSfxVolume;

		public Dictionary<string, AudioClip> GroupSfx = new Dictionary<string, AudioClip>();

		public AudioClip Clip_ExperimentPurchased;
		public AudioClip Clip_PristigeClaimed;

		[Inject]
		GameModel model;

		void Start()
		{
			this.Inject();

			// The starting levels must be read before the subscriptions below, which can call
			// SetVolume at once and add these values as offsets.
			Mixer.GetFloat("MasterVolume", out defaultMasterVolume);
			Mixer.GetFloat("MusicVolume", out defaultMusicVolume);
			Mixer.GetFloat("SfxVolume", out defaultSfxVolume);

			model.MasterVolume.Subscribe(v => { SetVolume("MasterVolume", v, defaultMasterVolume); }).AddTo(gameObject);
			model.MusicVolume.Subscribe(v => { SetVolume("MusicVolume", v, defaultMusicVolume); }).AddTo(gameObject);
			model.SfxVolume.Subscribe(v => { SetVolume("SfxVolume", v, defaultSfxVolume); }).AddTo(gameObject);

			// ThrottleFirst lets the first purchase sound through and drops any others for half a
			// second, so rapid buying plays one sound.
			ReplayBroker.Default.Receive<GeneratorViewModel.GeneratorBuyEvent>()
				.ThrottleFirst(TimeSpan.FromSeconds(0.5))
				.Subscribe(x => { PlayResourceGroupSound(x.Generator.ResourceType.Group); })
				.AddTo(gameObject);

			ReplayBroker.Default.Receive<GameController.GameStartedEvent>()
				.Take(1)
				.Subscribe(_ => { Aud_Sfx.mute = false; })
				.AddTo(gameObject);

			MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
				.Subscribe(_ => { Aud_Sfx.PlayOneShot(Clip_ExperimentPurchased); })
				.AddTo(gameObject);

			MessageBroker.Default.Receive<PlatformAd.AdStartEvent>()
				.Subscribe(_ => { ToggleMute(true); })
				.AddTo(gameObject);

			MessageBroker.Default.Receive<PlatformAd.AdFinishEvent>()
				.Subscribe(_ => { ToggleMute(false); })
				.AddTo(gameObject);

			MessageBroker.Default.Receive<PlatformAd.AdRewardEvent>()
				.Subscribe(_ => { ToggleMute(false); })
				.AddTo(gameObject);

			MessageBroker.Default.Receive<PlatformAd.AdFailEvent>()
				.Subscribe(_ => { ToggleMute(false); })
				.AddTo(gameObject);
		}

		void SetVolume(string channel, float lineralValue, float defaultVal)
		{
			// Squaring the linear value and taking 20·log10 gives 40·log10(v) decibels. For 0.5
			// the square is 0.25, log10 is about -0.602, so the result is about -12 dB below the
			// channel's starting level, while 1 gives 0 dB.
			float channelVolume = 20 * Mathf.Log10(lineralValue * lineralValue);

			// Zero gives log10(0), which is negative infinity, so it is replaced by -80 dB.
			if (float.IsInfinity(channelVolume))
				channelVolume = -80;

			Mixer.SetFloat(channel, channelVolume + defaultVal);

			// This snippet of code is here just to fix the issue of having music not be playing when starting without music volume
			if (!Aud_BackgroundMusic.isPlaying && model.MasterVolume.Value * model.MusicVolume.Value > 0)
				Aud_BackgroundMusic.PlayDelayed(0.01f);
		}

		public void PlaySfxOneShot(AudioClip clip)
		{
			Aud_Sfx.PlayOneShot(clip);
		}

		public void PlayResourceGroupSound(string id)
		{
			// The fallback argument is evaluated before the lookup, so the dictionary must hold
			// the Resources.None.Id key even when id is present, or the indexer throws.
			var clip = GroupSfx.TryGetValue(id, GroupSfx[Resources.None.Id]);
			Aud_Sfx.PlayOneShot(clip);
		}

		public void ToggleMute(bool mute)
		{
			// Calls that repeat the current state return here, so a second mute can't overwrite
			// the saved volumes with zeros, and a second unmute, such as when both finish and
			// reward events arrive, does nothing.
			if (mute == IsMuted)
				return;

			IsMuted = mute;

			if (mute)
			{
				unmutedMasterVolume = model.MasterVolume.Value;
				unmutedMusicVolume = model.MusicVolume.Value;
				unmutedSfxVolume = model.SfxVolume.Value;

				model.MasterVolume.Value = 0;
				model.MusicVolume.Value = 0;
				model.SfxVolume.Value = 0;

			} else
			{
				model.MasterVolume.Value = unmutedMasterVolume;
				model.MusicVolume.Value = unmutedMusicVolume;
				model.SfxVolume.Value = unmutedSfxVolume;
			}
		}
	}
}
