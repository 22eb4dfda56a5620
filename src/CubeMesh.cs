/*
 * Keeps a per-vertex colour array for the TileManager mesh, and renders that mesh into a cubemap
 * exposed as a global shader texture under shaderName. Setup must run before any SetVerts call,
 * because it creates the colour array and cubemap. Edits only set a flag, and LateUpdate applies
 * them with a single cubemap render per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CubeMesh : MonoBehaviour {
	Mesh cubeMesh;

	public Color defaultColor = Color.white;
	Color [] colors;
	Cubemap cubemap;

	bool apply = false;

	static Color[] masks = {
		new Color (1,0,0,0),
		new Color (0,1,0,0), 
		new Color (0,0,1,0),
		new Color (0,0,0,1)}; 
	public void SetVerts(List<int> verts,float value ,int index) {
		Color mask = masks [index];
		foreach (int vert in verts) {
			// Only the channel chosen by index is replaced; with index 2 and value 0.5, (r,g,b,a)
			// becomes (r,g,0.5,a).
			colors[vert] = colors[vert]*(Color.white-mask) + value*mask;
		}
		apply = true;
	}

	public void SetVerts(List<int> verts,Color color) {
		foreach (int vert in verts) {
			colors[vert] = color;
		}
		apply = true;
	}

	public void ApplyColors() {
		cubeMesh.colors = colors;
		RenderCube ();
		apply = false;
	}


	void SetAllVerts(Color color){
		for (int i=0; i<cubeMesh.vertexCount; i++) {
			colors[i] = color;
		}
		apply = true;
	}
	public void ResetAllVerts(){
		SetAllVerts(defaultColor);
		apply = true;
	}
	public string shaderName;

	void Awake () {
	}

	void RenderCube () {
		// The rotation is reset so that cube faces line up with world axes.
		transform.rotation = Quaternion.identity;
		Camera cam = GetComponent<Camera>();
		cam.RenderToCubemap(cubemap);
	}

	public void Setup () {
		GetComponent<MeshFilter>().mesh = GetComponentInParent<TileManager>().mesh;
		cubeMesh =GetComponent<MeshFilter>().mesh;
		colors = new Color[cubeMesh.vertexCount];
		SetAllVerts (defaultColor);

		SetupTexture ();
	}

	void SetupTexture () {
		// The cube size is the smallest power of two at or above one eighth of the vertex count,
		// with a minimum of 2; 1000 verts gives 125, so 128.
		int minSize=2,minCube = cubeMesh.vertexCount/8;
		while (minSize < minCube) {
			minSize += minSize;
		}
		print ("Min Size = "+minCube+", Cube Size = "+minSize);
		cubemap = new Cubemap(minSize,TextureFormat.ARGB32,false);
		Shader.SetGlobalTexture(shaderName,cubemap);
	}

	void Start () {
	}

	void LateUpdate () {
		if (apply) {
			ApplyColors ();
		}
	}
}
