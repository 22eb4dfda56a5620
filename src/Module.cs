/*
 * Represents a placed terrain module together with its triangle, dealer, types and ModuleInfo,
 * whose height Start copies. Its two methods push per-corner brush data into materials and bake
 * per-vertex shading into meshes.
 */
using UnityEngine;

public class Module : MonoBehaviour {
	public struct ModuleInfo{
		public int height;
		public int rotation;
		public bool mirror;
		public GameObject obj;
	}
	public int height;
	public ModuleInfo moduleInfo;
	public ModuleDealer moduleDealer;
	public int[] type;
	public GameTriangle gameTriangle;

	/// <summary>
	/// For each of three corner slots, indexes picks which brush, height and ao entry feeds that
	/// slot. Heights use 0.25 per step plus the brush offset.
	/// </summary>
	void UpdateShader(int[] indexes, Brush[] brushes, int[] heights, float[] aos){
		MeshRenderer[] meshRenderers = transform.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer meshRenderer in meshRenderers){
			for(int i = 0; i < 3; i++){
				meshRenderer.material.SetColor("_Color" + i, brushes[indexes[i]].color);
				meshRenderer.material.SetTexture("_TopTex" + i, brushes[indexes[i]].texture);
				meshRenderer.material.SetFloat("_Height" + i, heights[indexes[i]] * 0.25f + brushes[indexes[i]].heightOffset);
				meshRenderer.material.SetFloat("_Ao" + i, aos[indexes[i]]);
			}
		}
	}

	/// <summary>
	/// Blends the parent GameVert's ao 60/40 with a smoothstep of normal Y, then maps [−1, 1] to
	/// [0, 1] in the colour alpha. For example, ao 1 with an upward normal gives 0.6. Tangent w
	/// holds the vertex y plus 0.25.
	/// </summary>
	public void UpdateVertShader(){
		MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter meshFilter in meshFilters){
			Mesh mesh = meshFilter.mesh;
			Vector3[] normals = mesh.normals;
			Color32[] aos = new Color32[mesh.vertexCount];
			Vector4[] vertPos = new Vector4[mesh.vertexCount];
			for(int i = 0; i < mesh.vertexCount; i++){
				aos[i] = new Color(1, 1, 1, 0);
				vertPos[i] = new Vector4(1, 1, 1, mesh.vertices[i].y + 0.25f);
				float ao = gameObject.GetComponentInParent<GameVert>().ao;
				ao = Mathf.Lerp(ao, Mathf.SmoothStep(1, -1, normals[i].y), 0.4f);
				ao = ao * 0.5f + 0.5f;
				aos[i] += Color.black * ao;
			}
			mesh.colors32 = aos;
			mesh.tangents = vertPos;
		}
	}

	// Use this for initialization
	void Start () {
		height = moduleInfo.height;
	}

	// Update is called once per frame
	void Update () {

	}
}
