/*
 * Keeps a single sound player: the first instance adds an AudioSource and becomes instance, and
 * any later one destroys its whole GameObject.
 */
using UnityEngine;

public class SoundController : MonoBehaviour {

	private static SoundController s_instance = null;
	public static SoundController instance {
		get { return s_instance; }
	}
	
	private AudioSource audioPlayer;

	private void Awake() {
		if (s_instance != null) {
			Destroy(gameObject);
		} else {
			audioPlayer = gameObject.AddComponent<AudioSource>();
			s_instance = this;
		}
	}
	
	public void PlayOneShot(AudioClip sound, float volume) {
		audioPlayer.PlayOneShot(sound, volume);
	}
}
