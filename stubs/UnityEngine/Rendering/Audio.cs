// Stand-in for Unity's AudioSource and AudioClip: plain holders; nothing is heard. A source plays from Play until
// Stop, or until its clip's length has passed (by Time.time, scaled by pitch) when it doesn't loop.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object
	{
		int samples;
		int frequency;

		public float length { get { return frequency <= 0 ? 0f : (float)samples / frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float startTime;
		float oneShotEnd = float.NegativeInfinity;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public bool bypassEffects { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }

		float elapsed { get { return Mathf.Max(0f, Time.time - startTime) * Mathf.Abs(pitch); } }

		bool ClipPlaying
		{
			get { return playing && (loop || clip == null || clip.length <= 0f || elapsed < clip.length); }
		}

		public bool isPlaying { get { return ClipPlaying || Time.time < oneShotEnd; } }

		// the playback position in the clip, in seconds
		public float time
		{
			get
			{
				if (!ClipPlaying || clip == null || clip.length <= 0f)
					return 0f;
				return loop ? elapsed % clip.length : elapsed;
			}
			set { startTime = Time.time - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f); }
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		// delay in samples at 44.1 kHz, as Unity's Play(ulong)
		public void Play(ulong delay)
		{
			playing = true;
			startTime = Time.time + delay / 44100f;
		}

		public void Stop()
		{
			playing = false;
			oneShotEnd = float.NegativeInfinity;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
				oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f));
		}

		// as Unity does: a "One shot audio" object with its own source, gone when the clip ends
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null)
				return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			Destroy(go, clip.length);
		}
	}
}
