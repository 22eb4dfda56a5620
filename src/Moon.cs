using UnityEngine;

/// <summary>
/// Needs a parent: spinning the parent carries this object around the parent's pivot.
/// </summary>
public class Moon : MonoBehaviour {

	public float rotationSpeed;
	public float orbitSpeed;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(Vector3.up * Time.deltaTime * rotationSpeed);
		// Rates are in degrees per second, scaled by frame time.
		transform.parent.Rotate (Vector3.up * Time.deltaTime * orbitSpeed);
	}
}
