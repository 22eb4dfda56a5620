using UnityEngine;

public class CubeCamera : MonoBehaviour {
	public Camera cam;
	// Use this for initialization
	void Start () {
	
	}
	void SetupCubes () {
		
	}

	void RenderCubes () {
		
	}

	// Update is called once per frame
	void Update () {
	
	}
}
