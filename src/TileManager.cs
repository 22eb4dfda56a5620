using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds a tile per mesh vertex, a triangle per mesh triangle and an edge per shared triangle
/// side, with water and cloud amounts on each, then steps the flow every frame.
/// </summary>
public class TileManager : MonoBehaviour {
	[HideInInspector]
	public Mesh mesh;
	[HideInInspector]
	public GameVert[] gameVerts;
	public Dictionary<Vector3, GameVert> gameVertsDict = new Dictionary<Vector3, GameVert>();
	public CubeMesh cubeAo;
	public CubeMesh cubeLand;
	public CubeMesh cubeClick;
	public bool hq = true;

	List<GameEdge> gameEdges = new List<GameEdge>();

	void CreateTiles(Brush defaultBrush){
		Vector3[] vertices = mesh.vertices;
		gameVerts = new GameVert[vertices.Length];
		for(int i = 0; i < vertices.Length; i++){
			GameObject tile = new GameObject("Tile " + i);
			tile.transform.SetParent(transform, false);
			tile.AddComponent<CapsuleCollider>();
			GameVert gameVert = tile.AddComponent<GameVert>();
			gameVert.vert = i;
			gameVert.verts.Add(i);
			gameVert.polarity = Mathf.Abs(vertices[i].normalized.y);
			gameVert.brush = defaultBrush;
			gameVerts[i] = gameVert;
			gameVertsDict[vertices[i]] = gameVert;
		}
	}

	void CreateTriangles(){
		int[] triangles = mesh.triangles;
		for(int i = 0; i < triangles.Length / 3; i++){
			GameTriangle gameTriangle = new GameTriangle();
			gameTriangle.tileManager = this;
			gameTriangle.index = i;
			gameTriangle.verts = new int[]{triangles[i * 3], triangles[i * 3 + 1], triangles[i * 3 + 2]};
			foreach(GameVert gameVert in gameTriangle.GetGameVerts()){
				gameVert.gameTriangles.Add(gameTriangle);
			}
			gameTriangle.Awake();
		}
	}

	void CreateEdges(){
		int[] triangles = mesh.triangles;
		HashSet<int> pairs = new HashSet<int>();
		for(int i = 0; i < triangles.Length; i++){
			GameVert from = gameVerts[triangles[i]];
			// The side from this corner to the next corner of the same triangle.
			GameVert to = gameVerts[triangles[i - i % 3 + (i + 1) % 3]];
			if(!pairs.Add(Mathf.Min(from.vert, to.vert) * gameVerts.Length + Mathf.Max(from.vert, to.vert))) continue;
			GameEdge gameEdge = new GameEdge();
			gameEdge.tileManager = this;
			gameEdge.gameVerts = new GameVert[]{from, to};
			gameEdge.direction = (to.transform.localPosition - from.transform.localPosition).normalized;
			gameEdge.CalculateRestFlow();
			gameEdges.Add(gameEdge);
		}
	}

	void CreateFluid(FluidSystem fluidSystem){
		foreach(GameVert gameVert in gameVerts){
			GameVert.FluidVert fluidVert = new GameVert.FluidVert();
			fluidVert.amount = 1;
			gameVert.fluidVerts.Add(fluidSystem, fluidVert);
		}
		foreach(GameEdge gameEdge in gameEdges){
			GameEdge.FluidEdge fluidEdge = new GameEdge.FluidEdge();
			fluidEdge.fSystem = fluidSystem;
			fluidEdge.fluidVerts = new GameVert.FluidVert[]{gameEdge.gameVerts[0].fluidVerts[fluidSystem], gameEdge.gameVerts[1].fluidVerts[fluidSystem]};
			gameEdge.fluidEdges.Add(fluidSystem, fluidEdge);
		}
	}

	void Awake(){
		Planet planet = GetComponent<Planet>();
		mesh = GetComponent<MeshFilter>().mesh;
		CreateTiles(planet.brushSet.defaultBrush);
		CreateTriangles();
		// Setup places the tiles, which the triangle sort and the edge directions read.
		foreach(GameVert gameVert in gameVerts) gameVert.Setup();
		foreach(GameVert gameVert in gameVerts) gameVert.SortTriangles();
		CreateEdges();
		CreateFluid(planet.waterFlow);
		CreateFluid(planet.cloudFlow);
		cubeAo.Setup();
		cubeLand.Setup();
		cubeClick.Setup();
	}

	/// <summary>
	/// Every edge's flow is worked out before any fluid moves. In low quality the fluid meshes keep
	/// their low quality colours.
	/// </summary>
	void Update(){
		foreach(GameVert gameVert in gameVerts) gameVert.UpdateFlow();
		foreach(GameEdge gameEdge in gameEdges) gameEdge.UpdateFlow();
		foreach(GameEdge gameEdge in gameEdges) gameEdge.ExecuteFlow();
		if(hq){
			Planet planet = GetComponent<Planet>();
			planet.waterFlow.UpdateFlow();
			planet.cloudFlow.UpdateFlow();
		}
	}
}
