using UnityEngine;

/// <summary>
/// The planet object: the settings and scene references that tiles, clouds and the camera read.
/// Start hands the planet to the main camera and, in high quality, creates the clouds.
/// </summary>
public class Planet : MonoBehaviour {
	public float radius = 5;
	public FluidSystem waterFlow;
	public FluidSystem cloudFlow;
	public bool hq = true;
	public BrushSet brushSet;
	public float aoIterpolator = 0.5f;
	public ParticleSystem debris;
	public ParticleSystem dust;
	public GameObject cloudPrefab;
	public int cloudCount = 4;

	[HideInInspector]
	public float clickMagnitude;
	[HideInInspector]
	public GameVert hoverVert;

	// The height cap is kept on the brush set.
	public int maxHeight {
		get { return brushSet.MaxHeight; }
	}

	public void CreateClouds(){
		for(int i = 0; i < cloudCount; i++){
			GameObject cloud = Instantiate(cloudPrefab);
			cloud.transform.SetParent(transform, false);
			cloud.SetActive(true);
		}
	}

	void Start(){
		Camera.main.GetComponent<EventCamera>().SetPlanet(gameObject);
		if(hq) CreateClouds();
	}
}
