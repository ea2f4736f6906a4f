/*
 * Plays one looping ambient clip and one-shot effects for mini cubes being added or destroyed, all
 * through a single AudioSource. Awake stores the instance in the static field, then sets the
 * source up and starts the loop at once. Sounds for each cube type come from
 * CubeDatabase.ins.miniCubeTypes. When the index is out of range or the type has no clip, a
 * fallback clip is used instead.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {

	static			AudioManager	s_ins;

	AudioSource		playerRef;

	public AudioClip envClip;

	public AudioClip[] miniCubeAddClip;
	public AudioClip DefaultDestroySound;

	private bool isInitialized = false;

	void Awake()
	{
		s_ins = this;
		Init();
	}
	
	//Properties
	public static AudioManager ins
	{
		get 
		{
			return s_ins;
		}
	}

	void Init()
	{
		playerRef = GetComponent<AudioSource>();

		if (playerRef == null)
		{
			playerRef = gameObject.AddComponent<AudioSource>();
		}

		playerRef.playOnAwake = false;
		playerRef.loop = true;
		playerRef.clip = envClip;

		isInitialized = true;

		PlayAudio();

	}

	public void PlayAudio()
	{
		playerRef.Play();
	}

	public float GetVolume()
	{
		return playerRef.volume;
	}

	public float AdjustVolume(float amount)
	{
		playerRef.volume += amount;
		playerRef.volume = Mathf.Clamp01(playerRef.volume);

		return playerRef.volume;
	}

	public void PlayMiniCubeAdd(int typeIndex)
	{

		if (typeIndex < CubeDatabase.ins.miniCubeTypes.Length)
			if(CubeDatabase.ins.miniCubeTypes[typeIndex].spawnSound != null)
			{
				playerRef.PlayOneShot(CubeDatabase.ins.miniCubeTypes[typeIndex].spawnSound);
				return;
			}
		// Random.Range(0,100) gives 0..99, and the modulo folds that into the clip array: with 4
		// clips, 57 % 4 = 1.
		int s = Random.Range(0,100) % miniCubeAddClip.Length;
		if (s < miniCubeAddClip.Length)
		{
			playerRef.PlayOneShot(miniCubeAddClip[s]);
		}
	}

	public void PlayMiniCubeDestroy(int typeIndex)
	{
		if (typeIndex < CubeDatabase.ins.miniCubeTypes.Length)
			if(CubeDatabase.ins.miniCubeTypes[typeIndex].destroySound != null)
			{
				playerRef.PlayOneShot(CubeDatabase.ins.miniCubeTypes[typeIndex].destroySound);
				return;
			}
		playerRef.PlayOneShot(DefaultDestroySound);
	}

}
