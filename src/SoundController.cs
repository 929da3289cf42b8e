/*
 * Plays music and sound effects through one persistent instance, tagging each clip name as "music"
 * or "effect" in a shared table that volume lookups and stop-by-type calls read. The public Play
 * methods record the tag first, then pass the clip to the private Play. That method routes it to
 * the music, effect or effect-loop source at master volume times type volume. Start loads saved
 * volumes and pushes them to the sliders. The slider handlers save new values and rescale every
 * playing source. Clips that were never tagged get volume 1 and are ignored by StopMusic and
 * StopEffects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SoundController : MonoBehaviour {

	public static SoundController instance = null;

	public Slider masterVolumeSlider;
	public Slider musicVolumeSlider;
	public Slider effectVolumeSlider;
	public AudioSource music;
	public AudioSource click1;
	public AudioSource effect;
	public AudioSource effectLoop;

	public float masterVolume = 0.8f;
	public float musicVolume = 0.6f;
	public float effectVolume = 1f;

	/// <summary>
	/// Keyed by clip name, not by clip, so two clips with the same name share one tag.
	/// </summary>
	private Hashtable clipTypeMap = new Hashtable();

	void Awake () {

		// The first instance survives scene loads. A later duplicate destroys only its own
		// component, not its GameObject.
		if (instance == null) {
			DontDestroyOnLoad (this);
			instance = this;
		} else if (instance != this) {
			Destroy (this);
		}

	}

	// Use this for initialization
	void Start () {
		// Values saved by the slider handlers win; the inspector values are only defaults.
		masterVolume = PlayerPrefs.GetFloat ("masterVolume", masterVolume);
		musicVolume = PlayerPrefs.GetFloat ("musicVolume", musicVolume);
		effectVolume = PlayerPrefs.GetFloat ("effectVolume", effectVolume);

		masterVolumeSlider.value = masterVolume;
		musicVolumeSlider.value = musicVolume;
		effectVolumeSlider.value = effectVolume;
	}

	public void PlayEffect(AudioSource audioSource) {
		clipTypeMap [audioSource.clip.name] = "effect";
		Play (audioSource.clip, false, 1f, "effect");
	}

	public void PlayMusic(AudioSource audioSource) {
		clipTypeMap [audioSource.clip.name] = "music";
		Play (audioSource.clip, true, 1f, "music");
	}

	public void PlayMusicIfNoMusic(string soundPath) {
		if (music.isPlaying) {
			return;
		}

		Play (soundPath, true);
	}

	public void Play(string soundPath, bool loop = false, float overrideVolume = 1f) {
		AudioClip audioClip = ResourceController.instance.LoadSound (soundPath);
		if (audioClip == null) {
			Debug.Log ("Play: No audio clip named: " + soundPath);
			return;
		}

		// The tag comes from a case-insensitive substring of the path, so "Melodic/playgame" is an
		// effect and any path containing "Music" is music.
		if (soundPath.ToLower ().Contains ("music")) {
			clipTypeMap [audioClip.name] = "music";
		} else {
			clipTypeMap [audioClip.name] = "effect";
		}

		Debug.Log ("Play sound: " + soundPath);
		Debug.Log ("Name: " + audioClip.name);

		Play (audioClip, loop, overrideVolume, (string) clipTypeMap [audioClip.name]);
	}

	void Play(AudioClip clip, bool loop = false, float overrideVolume = 1f, string type = "effect")  {
		if (clip != null) {
			// Example: master 0.8 and music 0.6 with override 1 give 0.48.
			float volume = GetTypeVolume(clip) * overrideVolume;
			Debug.Log ("Volume: " + volume);
			if (type == "effect") {
				if (loop == true) {
					// Asking for the loop that is already playing leaves it running instead of
					// restarting it.
					if (effectLoop.isPlaying && effectLoop.clip == clip) {
						return;
					}

					Debug.Log ("Play Effect Loop");
					effectLoop.clip = clip;
					effectLoop.loop = loop;
					effectLoop.volume = volume;
					effectLoop.Play ();
				} else {
					Debug.Log ("Play One Clip");
					// PlayOneShot lets overlapping effects mix on the single effect source.
					effect.PlayOneShot (clip, volume);
				}
			} else if (type == "music") {
				if (loop == true) {
					// Compared by name, so a separately loaded clip with the same name still
					// counts as already playing.
					if (music.isPlaying && music.clip.name == clip.name) {
						return;
					}

					Debug.Log ("Play Music Loop");
					music.clip = clip;
					music.loop = loop;
					music.volume = volume;
					music.Play ();
				} else {
					Debug.Log ("Play Music Once");
					music.PlayOneShot (clip, volume);
				}	
			}
		} 
	}

	public bool IsPlaying(AudioClip audioClip) {
		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
			foreach (AudioSource audioSource in audioSources) {
			if (audioSource.clip == audioClip && audioSource.isPlaying)
				return true;
		}

		return false;
	}

	public void Stop(string sound) {
		// The values "", "music" and "effects" are reserved; any other string is loaded as a sound
		// path.
		if (sound == string.Empty) {
			StopAll ();
			return;
		} else if (sound == "music") {
			StopMusic ();
			return;
		} else if (sound == "effects") {
			StopEffects ();
			return;
		}

		AudioClip clipToStop = ResourceController.instance.LoadSound (sound);
		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			// Only the first matching source is stopped, even if several play the same clip.
			if (audioSource.clip == clipToStop) {
				audioSource.Stop ();
				return;
			}		
		}	

		Debug.Log ("Stop: No audio source active named: " + sound);	
	}

	public void StopAll() {
		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			audioSource.Stop ();
		}			
	}

	public void StopMusic() {
		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			if (audioSource.clip == null) {
				continue;
			}
			// An untagged clip yields null here, so it is never stopped by type.
			if (clipTypeMap [audioSource.clip.name] as string == "music") {
				audioSource.Stop ();
			}
		}			
	}

	public void StopEffects() {
		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			if (audioSource.clip == null) {
				continue;
			}
			if (clipTypeMap [audioSource.clip.name] as string == "effect") {
				audioSource.Stop ();
			}
		}			
	}

	public void OnChangeMasterVolume (float value) {
		Debug.Log ("OnChangeMasterVolume: " + value);
		masterVolume = value;
		PlayerPrefs.SetFloat ("masterVolume", value);
		PlayerPrefs.Save ();

		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			if (audioSource.isPlaying && audioSource.clip != null) {
				// Only playing sources are rescaled, and any overrideVolume given at play time is
				// lost because GetTypeVolume ignores it.
				audioSource.volume = GetTypeVolume(audioSource.clip);
			}
		}
	}

	public void OnChangeMusicVolume (float value) {
		musicVolume = value;
		PlayerPrefs.SetFloat ("musicVolume", value);
		PlayerPrefs.Save ();

		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			if (audioSource.isPlaying && audioSource.clip != null) {
				audioSource.volume = GetTypeVolume(audioSource.clip);
			}
		}
	}

	public void OnChangeEffectVolume (float value) {
		effectVolume = value;
		PlayerPrefs.SetFloat ("effectVolume", value);
		PlayerPrefs.Save ();

		AudioSource[] audioSources = FindObjectsOfType<AudioSource>();

		foreach (AudioSource audioSource in audioSources) {
			if (audioSource.isPlaying && audioSource.clip != null) {
				audioSource.volume = GetTypeVolume(audioSource.clip);
			}
		}
	}

	float GetTypeVolume(AudioClip clip) {
		float volume = 1f;
		// A missing tag reads as null, so the volume stays at 1 whatever the sliders say.
		if (clipTypeMap [clip.name] as string == "music") {
			volume = masterVolume * musicVolume;
		} else if (clipTypeMap [clip.name] as string == "effect") {
			volume = masterVolume * effectVolume;
		}

		return volume;
	}
}
