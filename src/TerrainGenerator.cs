using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Rebuilds what was queued since the last frame: each tile once, then each triangle once, then,
/// with late set, each bridge partner that those triangles queued.
/// </summary>
public class TerrainGenerator : MonoBehaviour {
	public List<GameVert> vertsToUpdate = new List<GameVert>();
	public List<GameTriangle> trianglesToUpdate = new List<GameTriangle>();
	public List<GameTriangle> trianglesToLateUpdate = new List<GameTriangle>();
	[HideInInspector]
	public bool late;

	void Start(){
		vertsToUpdate.AddRange(GetComponent<TileManager>().gameVerts);
	}

	void Update(){
		foreach(GameVert gameVert in vertsToUpdate.Distinct().ToList()){
			gameVert.ClearVert();
			gameVert.UpdateVert();
		}
		foreach(GameTriangle gameTriangle in trianglesToUpdate.Distinct().ToList()){
			gameTriangle.UpdateTriangle();
		}
		late = true;
		foreach(GameTriangle gameTriangle in trianglesToLateUpdate.Distinct().ToList()){
			gameTriangle.UpdateTriangle();
		}
		late = false;
		vertsToUpdate.Clear();
		trianglesToUpdate.Clear();
		trianglesToLateUpdate.Clear();
	}
}
