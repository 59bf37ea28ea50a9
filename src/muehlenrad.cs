/*
 * Spins the object endlessly about its local z axis at 50 degrees per second.
 */
using UnityEngine;

public class Muehlenrad : MonoBehaviour {
	
	private float zrot;
	
	void Start () {
		
		zrot = 0;
	}
	
	void Update () {
		zrot += Time.deltaTime * 50.0f;
		transform.localEulerAngles = new Vector3(0, 0, zrot);	
	}
	
}
