/*
 * Break effect that faces the main camera, takes the broken cube type's material, and removes
 * itself two seconds after Burst.
 */
using UnityEngine;

public class CubeBreakParticalControl : MonoBehaviour {

	private bool isActive = true;

	void Start () 
	{
		transform.LookAt (Camera.main.transform);
	}

	public void Burst(int index)
	{
		GetComponent<Renderer>().sharedMaterial = CubeDatabase.ins.miniCubeTypes [index].mat;
		isActive = false;
		Invoke("Die", 2);
	}
	void OnEnable()
	{
		if(!isActive) Die();
	}

	void Die()
	{
		Destroy(gameObject);
	}
}
