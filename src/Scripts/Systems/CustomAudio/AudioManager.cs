/*
 * Singleton that owns every AudioSource it creates on its own game object, sorting them into sound
 * effects, one music track with fading predecessors, and one reused dialogue line. Play methods
 * add an AudioEntry to the dictionary and to the list or field matching its kind. FixedUpdate then
 * recomputes volumes from the category settings and pause state each step, steps fade-outs, pauses
 * or resumes dialogue around the in-game menu, and destroys sources that have finished. AudioEntry
 * reads the static Instance for its volume factors, and Start must run before any play call
 * because it creates the collections.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;
using HOGFramework;
using HOGFramework.Constants;
using FlatFramework;

public class AudioManager : CustomMonoBehaviour
{
	public static AudioManager Instance { get; private set; }

	/// <summary>
	/// Converts a resource-relative URL to its extension-less form before loading; the as cast
	/// gives null when the loaded object is not an AudioClip.
	/// </summary>
	public static AudioClip GetClipByUrl(string url)
	{
		return Bundles.LoadResource(FlatFramework.Utils.UrlConvert(url, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension),
		                            typeof(AudioClip)) as AudioClip;
	}

	/// <summary>
	/// True while the in-game menu exists, as set in FixedUpdate; it zeroes GlobalVolumeMultiplier
	/// and pauses dialogue.
	/// </summary>
	private bool paused;
	// the dialogue was paused here and is to be resumed, not cleared as finished
	private bool dialoguePaused;

	// All applicable audio sources.
	private CustomCollections.Dictionary<AudioEntry, AudioSource> audioSources;

	// Currently playing sounds.
	private CustomCollections.List<AudioEntry> currentSounds;

	// Currently playing music.
	private AudioEntry currentMusic;
	/// <summary>
	/// Set only by PlayCueMusic, and cleared by any later PlayMusic, by StopMusic, or when the
	/// music ends.
	/// </summary>
	private bool isCueMusic;

	// Currently fading out music.
	private CustomCollections.List<AudioEntry> fadingOutMusic; 

	// Currently playing dialogue.
	private AudioEntry currentDialogue;

	/// <summary>
	/// Category multipliers applied by AudioEntry.UpdateVolume, which clamps the product to 0..1.
	/// </summary>
	public float SoundVolume { get; set; }
	public float MusicVolume { get; set; }

	public float DialogueVolume { get; set; }

	[DllImport("winmm.dll")]
	public static extern uint waveOutGetNumDevs();

	/// <summary>
	/// Zero while paused, which silences sounds, music and dialogue through UpdateVolume, except
	/// sound effects flagged GlobalVolume.
	/// </summary>
	private float GlobalVolumeMultiplier
	{
		get { return paused ? 0f : 1f; }
	}

	private bool isFocused = true;

	/// <summary>
	/// Throws on a second instance rather than replacing Instance, then sets the default category
	/// volumes.
	/// </summary>
	public void Awake()
	{
		if (Instance != null)
		{
			throw new Exception("Error");
		}

		Instance = this;
		Instance.paused = false;
		Instance.SoundVolume = 0.7f;
		Instance.MusicVolume = 0.5f;
		Instance.DialogueVolume = 0.7f;
		isFocused = true;
	}

	public bool IsCueMusic
	{
		get { return isCueMusic; }
	}

	/// <summary>
	/// Counts wave output devices through the Windows winmm library, so it only works where that
	/// library can be loaded.
	/// </summary>
	public static bool IsSoundCardInstalled()
	{
		return (waveOutGetNumDevs() != 0);
	}

	public void Start()
	{
		audioSources = new CustomCollections.Dictionary<AudioEntry, AudioSource>();
		currentSounds = new CustomCollections.List<AudioEntry>();
		fadingOutMusic = new CustomCollections.List<AudioEntry>();
	}

	public AudioEntry PlaySound(string url)
	{
		return PlaySound(url, Sound.Volume.Full, Sound.Pan.Center, null);
	}

	public AudioEntry PlaySound(string url, float volume, float pan, UnityEngine.Object owner)
	{
		return PlaySound(url, volume, pan, owner, false);
	}

	public AudioEntry PlaySound(string url, float volume, float pan, UnityEngine.Object owner, bool globalVolume)
	{
		return PlaySound(GetClipByUrl(url), volume, pan, owner, globalVolume);
	}

	public AudioEntry PlaySound(AudioClip clip, float volume, float pan, UnityEngine.Object owner)
	{
		return PlaySound(clip, volume, pan, owner, false);
	}

	/// <summary>
	/// Each call adds a new AudioSource component; FixedUpdate destroys it once playback ends,
	/// since this path never marks the entry as manually managed.
	/// </summary>
	public AudioEntry PlaySound(AudioClip clip, float volume, float pan, UnityEngine.Object owner, bool globalVolume)
	{
		AudioEntry entry = new AudioEntry
		{
			AudioSource = gameObject.AddComponent<AudioSource>(),
			Clip = clip,
			Owner = owner,
			Volume = volume,
			Pan = pan,
			EntryType = AudioEntryType.Sfx,
			GlobalVolume = globalVolume
		};
		entry.AudioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

		currentSounds.Add(entry);
		audioSources.Add(entry, entry.AudioSource);

		// Play does nothing when the clip is null, so such an entry stays silent and is destroyed
		// on the next focused FixedUpdate.
		entry.Play();

		return entry;
	}

	/// <summary>
	/// The entry has no clip and its EntryType stays at the default Manual, so its volume is just
	/// Volume clamped; FixedUpdate never removes it, and StopSound only stops it unless told to
	/// skip manual management.
	/// </summary>
	public AudioEntry CreateManualManagedEntry()
	{
		AudioEntry entry = new AudioEntry
		{
			AudioSource = gameObject.AddComponent<AudioSource>(),
			Volume = 1f,
			ManualManagement = true
		};
		entry.AudioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

		currentSounds.Add(entry);
		audioSources.Add(entry, entry.AudioSource);

		return entry;
	}

	public void PlayCueMusic(AudioClip clip, float volume)
	{
		// Cue music does not loop and fades over 2 seconds when replaced; the flag is set after
		// PlayMusic because PlayMusic clears it.
		PlayMusic(clip, volume, Sound.Pan.Center, false, 2f);
		isCueMusic = true;
	}

	public void PlayCueMusic(string url, float volume)
	{
		PlayCueMusic(GetClipByUrl(url), volume);
	}

	public void PlayCueMusic(string url)
	{
		PlayCueMusic(url, Sound.Volume.Full);
	}

	/// <summary>
	/// Requesting the clip already held keeps that source and only updates its loop, fade time,
	/// volume and pan; any other clip sends the current track to fadingOutMusic and starts a fresh
	/// source.
	/// </summary>
	public AudioEntry PlayMusic(AudioClip clip, float volume, float pan, bool looped, float fadeOutTime)
	{
		isCueMusic = false;
		if (currentMusic != null && currentMusic.Clip != clip)
		{
			fadingOutMusic.Add(currentMusic);
			currentMusic.StartFadeOut();
		}

		if (currentMusic != null && currentMusic.Clip == clip)
		{
			currentMusic.AudioSource.loop = looped;
            currentMusic.FadeOutTime = fadeOutTime;
			currentMusic.Volume = volume;
			currentMusic.Pan = pan;
		} else {
			currentMusic = new AudioEntry
            {
                AudioSource = gameObject.AddComponent<AudioSource>(),
                Clip = clip,
                Owner = this,
                Volume = volume,
				Pan = pan,
                EntryType = AudioEntryType.Music,
				FadeOutTime = fadeOutTime
            };
			currentMusic.AudioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

            audioSources.Add(currentMusic, currentMusic.AudioSource);

			currentMusic.AudioSource.loop = looped;
			currentMusic.Play();
		}
		return currentMusic;
	}

	public AudioEntry PlayDialogue(string url, float volume, float pan)
	{
		return PlayDialogue(GetClipByUrl(url), volume, pan);
	}

	public AudioEntry PlayDialogue(AudioClip clip)
	{
		return PlayDialogue(clip, Sound.Volume.Full, Sound.Pan.Center);
	}

    /// <summary>
    /// Only one dialogue entry exists; a later call assigns the new clip through the Clip setter,
    /// which stops the line in progress before replacing it.
    /// </summary>
    public AudioEntry PlayDialogue(AudioClip clip, float volume, float pan)
	{
		if (currentDialogue == null)
		{
			currentDialogue = new AudioEntry
			{
				AudioSource = gameObject.AddComponent<AudioSource>(),
				Clip = clip,
				Owner = this,
				Volume = volume,
				Pan = pan,
				EntryType = AudioEntryType.Dialog
			};
			audioSources.Add(currentDialogue, currentDialogue.AudioSource);
			currentDialogue.AudioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

			currentDialogue.AudioSource.loop = false;
			currentDialogue.Play();
		} else {
			currentDialogue.Clip = clip;
			currentDialogue.Volume = volume;
			currentDialogue.Pan = pan;
			currentDialogue.Play();
		}
		return currentDialogue;
	}

	public AudioEntry GetCurrentMusicEntry()
	{
		return currentMusic;
	}

	/// <summary>
	/// Clearing the clip marks the dialogue as finished so FixedUpdate does not resume it; the
	/// entry and its source are kept for the next line.
	/// </summary>
	public void StopDialogue()
    {
		if (currentDialogue != null)
		{
			currentDialogue.AudioSource.Stop();
            currentDialogue.Clip = null;
		}
    }

	/// <summary>
	/// Fading only starts if the track is audible now; currentMusic is cleared either way, so a
	/// later PlayMusic of the same clip starts a new source.
	/// </summary>
	public void StopMusic()
	{
		if (currentMusic != null && currentMusic.AudioSource.isPlaying)
		{
			fadingOutMusic.Add(currentMusic);
			currentMusic.StartFadeOut();
		}
		currentMusic = null;
		isCueMusic = false;
	}

	/// <summary>
	/// Entries absent from the dictionary are ignored. A manually managed entry is only stopped
	/// unless skipManualManagement is true; otherwise its AudioSource is destroyed and the entry is
	/// dropped from the dictionary and the sound and fade-out lists.
	/// </summary>
	public void StopSound(AudioEntry entry, bool skipManualManagement)
    {
		if (!audioSources.ContainsKey(entry))
		{
			return;
		}

		audioSources[entry].Stop();

		if (skipManualManagement || !entry.ManualManagement)
		{
			FlatFramework.Utils.ControlledDestroy(audioSources[entry]);

			audioSources.Remove(entry);
			if (currentSounds.Contains(entry))
			{
				currentSounds.Remove(entry);
			}
			if (fadingOutMusic.Contains(entry))
			{
				fadingOutMusic.Remove(entry);
			}
		}
	}

	public void OnApplicationFocus(bool focus)
	{
		isFocused = focus;
	}

	public void FixedUpdate()
	{
		paused = IngameMenu.Instance != null;

		foreach (AudioEntry entry in currentSounds)
		{
			entry.UpdateVolume();
		}

		// Volume falls by fadeOutSpeed each step; once the clamped source volume reaches 0 the
		// source is stopped, and the clean-up loop below destroys it on a focused step.
		foreach (AudioEntry entry in fadingOutMusic)
		{
			entry.FadeOutStep();
			entry.UpdateVolume();
			entry.AudioSource.pan = entry.Pan;
			if (entry.AudioSource.volume <= 0f)
			{
				entry.AudioSource.Stop();
			}
		}

		if (currentMusic != null)
		{
			currentMusic.UpdateVolume();
		}

		// The order matters: on the first unpaused step after a menu pause, dialoguePaused is
		// still true, so the first test keeps the clip, the third resumes it, and only then is the
		// flag reset; a line that ended is cleared first so the third test does not replay it.
		if (currentDialogue != null && isFocused)
		{
			if (!paused && !dialoguePaused && !currentDialogue.AudioSource.isPlaying)
			{
				currentDialogue.Clip = null;
			}
			if (paused && currentDialogue.Clip != null && currentDialogue.AudioSource.isPlaying)
			{
				currentDialogue.AudioSource.Pause();
				dialoguePaused = true;
			}
			if (!paused && currentDialogue.Clip != null && !currentDialogue.AudioSource.isPlaying)
			{
				currentDialogue.AudioSource.Play();
			}
			if (!paused)
				dialoguePaused = false;
		}

		// While unfocused, pans are not refreshed and nothing is stopped or destroyed.
		if (!isFocused)
			return;

		foreach (AudioEntry entry in currentSounds)
		{
			entry.AudioSource.pan = entry.Pan;
		}

		if (currentMusic != null)
		{
			// A finished track is destroyed outright, bypassing the manual-management check, and
			// cue state is cleared.
			if (!currentMusic.AudioSource.isPlaying)
            {
                StopSound(currentMusic, true);
				currentMusic = null;
				isCueMusic = false;
            }
		}

		if (currentDialogue != null)
		{
			currentDialogue.UpdateVolume();
			if (!dialoguePaused && !currentDialogue.AudioSource.isPlaying)
			{
				currentDialogue.Clip = null;
			}
		}

		// The index only advances when the entry is kept, because StopSound removes it from
		// currentSounds and the next entry shifts into slot i.
		for (int i = 0; i < currentSounds.Count;)
		{
			if (!currentSounds[i].ManualManagement && !currentSounds[i].AudioSource.isPlaying)
			{
				StopSound(currentSounds[i], true);
			} else {
				i++;
			}
		}

		// Same index rule; fade-outs that have stopped are destroyed here.
		for (int i = 0; i < fadingOutMusic.Count;)
		{
			if (!fadingOutMusic[i].AudioSource.isPlaying)
			{
				StopSound(fadingOutMusic[i], true);
			}
			else
			{
				i++;
			}
		}
	}

	public enum AudioEntryType
	{
		Manual,
		Dialog,
		Music,
		Sfx,
	}

	/// <summary>
	/// Wraps one AudioSource with its own Volume and Pan, which FixedUpdate multiplies by category
	/// settings or copies onto the source.
	/// </summary>
	public class AudioEntry
	{
		private AudioSource audioSource;

		public AudioSource AudioSource
		{
			get { return audioSource; }
			// Throws when HOGFramework.Utils.SetReadOnly reports the assignment was not accepted.
			set { if (!HOGFramework.Utils.SetReadOnly(ref audioSource, value)) {throw new Exception(String.Empty);} }
		}

		public AudioClip Clip
		{
			get { return AudioSource.clip; }
			// Stops the source before swapping, so assigning any clip, even the same one or null,
			// halts playback.
			set { AudioSource.Stop(); AudioSource.clip = value; }
		}

		public UnityEngine.Object Owner;
		public float Pan;

		public float Volume;
        public bool ManualManagement;
        
		public float FadeOutTime;
		private float fadeOutSpeed;

		public bool GlobalVolume;

		public AudioEntryType EntryType;

		/// <summary>
		/// Example: an Sfx entry at Volume 1 with SoundVolume 0.7 and no menu open gets 1 × 0.7 × 1
		/// = 0.7; with GlobalVolume set it gets 1 regardless of SoundVolume or pause.
		/// </summary>
		public void UpdateVolume()
		{
			if (EntryType == AudioEntryType.Sfx)
			{
				AudioSource.volume = Mathf.Clamp01(!GlobalVolume ? Volume * AudioManager.Instance.SoundVolume * AudioManager.Instance.GlobalVolumeMultiplier : Volume);
			}

			if (EntryType == AudioEntryType.Music)
			{
				AudioSource.volume = Mathf.Clamp01(Volume * AudioManager.Instance.MusicVolume * AudioManager.Instance.GlobalVolumeMultiplier);
			}

            if (EntryType == AudioEntryType.Dialog)
            {
                AudioSource.volume = Mathf.Clamp01(Volume * AudioManager.Instance.DialogueVolume * AudioManager.Instance.GlobalVolumeMultiplier);
            }

            if (EntryType == AudioEntryType.Manual)
            {
                AudioSource.volume = Mathf.Clamp01(Volume);
            }
		}

        /// <summary>
        /// Pitch follows Time.timeScale only at start, so timeScale 0.5 plays the clip at pitch 0.5
        /// until the next Play.
        /// </summary>
        public void Play()
        {
            if (AudioSource.clip != null)
            {
                UpdateVolume();
                AudioSource.Play();
				AudioSource.pitch = Time.timeScale;
            }
        }

		/// <summary>
		/// Chosen so Volume reaches 0 after FadeOutTime seconds: Volume 1 and FadeOutTime 2 give
		/// 0.5 per second.
		/// </summary>
		public void StartFadeOut()
		{
			fadeOutSpeed = (Volume / FadeOutTime);
		}

		/// <summary>
		/// Called from FixedUpdate, where Time.deltaTime is the fixed time step; Volume may go
		/// below 0, which UpdateVolume clamps to 0.
		/// </summary>
		public void FadeOutStep()
		{
			Volume -= fadeOutSpeed * Time.deltaTime;
		}
	}
}
