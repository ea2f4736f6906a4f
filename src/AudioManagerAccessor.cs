/*
 * Forwards one-shot clips to the AudioSource on the shared AudioManager.
 */
using UnityEngine;

public class AudioManagerAccessor : MonoBehaviour {
	public void PlayOneShot(AudioClip clip)
	{
		AudioManager.ins.GetComponent<AudioSource>().PlayOneShot(clip);
	}
}
