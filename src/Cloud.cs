/*
 * Drives one cloud particle emitter that drifts over the planet surface. UpdateFlow samples
 * vertices within two rings of the current vertex and blends their cloud flow and evaporation by
 * angular closeness. Each frame, Flow eases the cloud toward that flow and a target height, emits
 * particles at a rate set by evaporation, and respawns the cloud at a random vertex once all its
 * particles have died. Shade colours child meshes from randomly rotated normals.
 */
using UnityEngine;
using System.Linq;

[RequireComponent (typeof(ParticleSystem))]
public class Cloud : MonoBehaviour {
	private ParticleSystem m_System;
	private ParticleSystem.Particle[] 	particles;
	public GameVert gameVert;
	public Planet planet;

	private float evaporation;
	
	private Vector3 flow = Vector3.zero;
	private Vector3 flowTarget = Vector3.zero;
	private float height;
	private float heightTarget;
	
	private float emissionTimer = 1.0f;
	
	private GameVert[] verts;
	private float sum;
	private float maxWeight;
	private float[] weights;
	private float weight;

	public float amount = 0.1f;

	public void UpdateFlow(){
		verts = gameVert.GetNeighbours (2).ToArray();
		weights = new float[verts.Length];
		maxWeight = 0;
		sum = 0;
		for (int i=0; i<verts.Length; i++) {
			// The weight is the inverse of the angle in degrees, and 0.001 keeps a zero angle
			// finite; angles of 1° and 4° give weights near 1 and 0.25, which normalise to 0.8 and
			// 0.2.
			weights[i] = 1 / (Vector3.Angle(transform.localPosition, verts[i].transform.localPosition) + 0.001f);
			sum = sum + weights[i];
			if (weights[i] > maxWeight){
				// The cloud adopts the nearest neighbour as its vertex, so later updates sample
				// around where it has drifted.
				gameVert = verts[i];
				maxWeight = weights[i];
			}
		}
		
		flowTarget = Vector3.zero;
		// Denser cloud flow keeps clouds lower; density 0.5 puts the target at radius + 0.5.
		heightTarget = planet.radius + 0.25f/planet.cloudFlow.density;
		evaporation = 0;
		for (int i=0; i<verts.Length; i++) {
			weight = weights[i] / sum;
			flowTarget += verts[i].fluidVerts[planet.cloudFlow].flow * weight;
			evaporation += verts[i].evaporation * weight;
		}
	}

	void Flow () {
		flow = Vector3.MoveTowards (flow, flowTarget, Time.deltaTime);
		// The step is proportional to the remaining gap, so height approaches its target
		// exponentially rather than at a fixed speed.
		height = Mathf.MoveTowards (height, heightTarget, Mathf.Abs(height-heightTarget)*Time.deltaTime);
		
		transform.localPosition += flow * Time.deltaTime;
		// Renormalising after each move keeps the cloud on a sphere of the current height.
		transform.localPosition = transform.localPosition.normalized * height;
		transform.LookAt (planet.transform.position, transform.up);
		
		// Higher evaporation drains the timer faster; zero or negative evaporation stops emission.
		emissionTimer -= Mathf.Max (evaporation,0f) * Time.deltaTime * 10f;
		// All particles have died, so the cloud respawns elsewhere and resamples its flow.
		if (m_System.GetParticles(particles) == 0){
			Setup ();
			UpdateFlow ();
		}
		if (emissionTimer <= 0) {
			emissionTimer = 1;
			m_System.Emit (1);
		}
	}

	void Setup(){
		TileManager tileManager = planet.GetComponent<TileManager> ();

		gameVert = tileManager.gameVerts [Random.Range (0, tileManager.gameVerts.Length)];

		height = planet.radius + 0.8f;

		// Placed 0.2 out along the vertex's forward axis; the next Flow call snaps it to radius +
		// 0.8.
		transform.localPosition = gameVert.transform.localPosition + gameVert.transform.forward * 0.2f;

		m_System.Emit (Random.Range (1, 4));
	}

	public void Shade () {
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter meshFilter in meshFilters) {
			Mesh mesh = meshFilter.mesh;
			Color32[] colors = new Color32[mesh.vertexCount];
			Vector3[] normals = mesh.normals;

			Quaternion quat = Quaternion.Euler (Vector3.one*Random.Range(0f,1000000f));
			Matrix4x4 rotMat = Matrix4x4.TRS (Vector3.zero, quat, Vector3.one);
			for (int i=0; i<mesh.vertexCount; i++) {
				// A random rotation of the normal, mapped from −1..1 into 0..1, gives each mesh
				// its own tint.
				Vector3 tint = rotMat.MultiplyVector(mesh.normals[i])*0.5f + Vector3.one*0.5f;
				colors [i] = new Color (tint.x, tint.y, tint.z, 0);

				// Color.black·val is (0,0,0,val), so only alpha grows with vertex height; y = 0.2
				// gives 0.7, clamped when stored as Color32.
				float val = (mesh.vertices [i].y * 2 + 0.3f);
				colors [i] += Color.black*val;
				
				// Normals are replaced with the radial direction from the mesh origin.
				normals[i] = mesh.vertices [i].normalized;

			}
			mesh.colors32 = colors;
			mesh.normals = normals;
		}
	}
	
	void InitializeIfNeeded () {
		if (m_System == null)
			m_System = GetComponent<ParticleSystem> ();
		
		// GetParticles fills this buffer, so it must hold maxParticles entries.
		if (particles == null || particles.Length < m_System.maxParticles)
			particles = new ParticleSystem.Particle[m_System.maxParticles];
	}

	// Use this for initialization
	void Start () {
		InitializeIfNeeded ();

		planet = GetComponentInParent<Planet> ();
		Setup();
		amount = Random.value*2;
		
		UpdateFlow ();
	}
	
	// Update is called once per frame
	void Update () {
		Flow ();
	}
}
