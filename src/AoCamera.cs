/*
 * Renders the scene once through a replacement shader into a mipmapped cubemap sized from the tile
 * vertex count, and publishes that cubemap to all shaders. Each LateUpdate also publishes a matrix
 * relating the camera's current pose to its pose at the last render; setting update to true
 * triggers a fresh render.
 */
using UnityEngine;

public class AoCamera : MonoBehaviour {
	Camera cam;
	public Shader shader;
	Cubemap cubemap;
	Matrix4x4 snapshot;
	public bool update = true;

	// Use this for initialization
	void Start () {
		cam = GetComponent<Camera>();
		cam.SetReplacementShader(shader, null);

		// The cube size is the smallest power of two at or above half the vertex count, with a
		// minimum of 2; 300 verts gives 150, so 2, 4 … 128, 256.
		int cubeSize=2,minCube = GetComponent<TileManager>().gameVerts.Length/2;
		while (cubeSize < minCube) {
			cubeSize += cubeSize;
		}
		print ("Min Size = "+minCube+", Ao Cube Size = "+cubeSize);
		cubemap = new Cubemap(cubeSize,TextureFormat.ARGB32,true);
		cubemap.filterMode = FilterMode.Trilinear;
		Shader.SetGlobalTexture("_CubeAo2",cubemap);
	}

	void RenderCube () {
		// Face mask 63 sets bits 0 to 5, so all six faces are rendered.
		cam.RenderToCubemap(cubemap, 63);
		snapshot = transform.localToWorldMatrix;
		update = false;
	}

	void LateUpdate () {
		if (update) {
			RenderCube ();
		}
		// This is the identity while the camera stays where it was at the render, and it takes up
		// any movement since then.
		Shader.SetGlobalMatrix("_W2Ao", snapshot * transform.worldToLocalMatrix);
	}
}
