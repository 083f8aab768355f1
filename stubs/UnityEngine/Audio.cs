// Engine stand-in: audio (AudioClip, AudioSource, AudioListener, UnityEngine.Audio.AudioMixer); sources record what they play, nothing sounds.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] bool m_Mute;
		bool playing;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		/// <summary>True once Play was called, while the source has a clip.</summary>
		public bool isPlaying { get { return playing && m_Clip != null; } }

		public void Play() { playing = true; }
		public void PlayDelayed(float delay) { playing = true; }
		public void PlayOneShot(AudioClip clip) { }
	}
}

namespace UnityEngine.Audio
{
	/// <summary>A mixer's exposed parameters: GetFloat answers what SetFloat stored, false for a name never set.</summary>
	public class AudioMixer : Object
	{
		[SerializeField] List<string> m_Names = new List<string>();
		[SerializeField] List<float> m_Values = new List<float>();

		public bool SetFloat(string name, float value)
		{
			var i = m_Names.IndexOf(name);
			if (i < 0) { m_Names.Add(name); m_Values.Add(value); }
			else m_Values[i] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			var i = m_Names.IndexOf(name);
			value = i < 0 ? 0f : m_Values[i];
			return i >= 0;
		}
	}
}
