/*
 * A single shared audio player. Source 0 plays the background clip, and source 1 plays one-shot
 * effects chosen by index into sfx. The first instance becomes the static instance, and any later
 * copy destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class SoundManager : MonoBehaviour {

	[System.NonSerialized]
	public static SoundManager instance;
	public bool dontDestroy = false;

	public AudioSource[] audioSources;
	public AudioClip bdSound;
	public AudioClip[] sfx;

	/// <summary>
	/// Write-only; the value sets the background loop's pitch.
	/// </summary>
	public virtual float BdSoundPitch {
		set {
			Debug.Log(value);
			audioSources[0].pitch = value;
		}
	}

	public virtual void Awake () {
		if(instance == null)
			instance = this;
		else
			Destroy( gameObject );

		// Keeps the component alive across scene loads, such as Menu loading scene "001".
		if ( dontDestroy ) DontDestroyOnLoad( this );

		audioSources[0].clip = bdSound;
	}

	public virtual void OnPlayBdSound(bool trigger) {
		if(trigger)
			audioSources[0].Play();
		else
			audioSources[0].Stop();
	}

	public virtual void OnPlaySfx(int index) {
		// index must be within sfx.
		audioSources[1].PlayOneShot(sfx[index]);
	}

	public virtual void OnSoundSwitch(int trigger) {
		// 0 mutes both sources; any other value unmutes them.
		if(trigger == 0) {
			audioSources[0].mute = true;
			audioSources[1].mute = true;
		}
		else {
			audioSources[0].mute = false;
			audioSources[1].mute = false;
		}
	}
}
