/*
 * Each CustomUpdate floors animatedAudioIndex and acts only when the result differs from the last
 * index handled. A valid index with a clip plays that clip, and any other index stops the sound.
 * OnDeactivate resets the remembered index, so the same index starts its clip again after
 * reactivation.
 */
using FlatFramework;
using System.Collections.Generic;
using UnityEngine;

// The sound track of an animation: starts clips[floor(animatedAudioIndex)] whenever that index changes.
public class SlideAudio : Body {
	public float animatedAudioIndex;
	
	public List<AudioClip> clips = new List<AudioClip>();
	
	int playingIndex = -1;
	
	private AudioSource AudioSource {
		get {
			AudioSource audioSource = GetComponent<AudioSource>();
			return audioSource != null ? audioSource : gameObject.AddComponent<AudioSource>();
		}
	}
	
	protected override FlatBounds GetLocalBoundsStatic () {
		return new FlatBounds();
	}
	
	public int AddClip (AudioClip clip) {
		clips.Add(clip);
		return clips.Count-1;
	}
	
	public override void CustomUpdate () {
		base.CustomUpdate();
		int index = Mathf.FloorToInt(animatedAudioIndex);
		if (index == playingIndex) return;
		playingIndex = index;
		if (index >= 0 && index < clips.Count && clips[index] != null) {
			AudioSource.clip = clips[index];
			AudioSource.Play();
		} else if (GetComponent<AudioSource>() != null) {
			AudioSource.Stop();
		}
	}
	
	public override void OnDeactivate () {
		base.OnDeactivate();
		playingIndex = -1;
		if (GetComponent<AudioSource>() != null) AudioSource.Stop();
	}
}
