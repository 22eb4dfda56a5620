/*
 * Turns one vertex of a planet mesh into a clickable terrain column that has a brush and an
 * integer height. A left or right click edits every vertex in the brush-sized area through
 * SetVert, which plays sounds, emits particles, writes the click visuals and queues changed
 * vertices in the parent TerrainGenerator. UpdateVert then rebuilds the vertex's models and
 * collider, writes its colour and height into the TileManager cube channels, and refreshes ambient
 * occlusion around it. GetNeighbours walks shared triangles to find these areas. Each LateUpdate
 * also moves fluid between the planet's water and cloud systems in fluidVerts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameVert : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
	public Brush brush;
	public AudioClip audioSplashUp;
	public AudioClip audioSplashDown;
	[HideInInspector]
	public int vert;
	/// <summary>
	/// Static, so every instance shares it. Setup overwrites it with the parent's mesh, and all
	/// vertices then read the mesh assigned last.
	/// </summary>
	public static Mesh mesh;
	public float seed;
	public int height;
	public float ao;
	public float polarity;
	/// <summary>
	/// Computed in SetupTransform from how far neighbouring mesh vertices lie along this vertex's
	/// radial direction, and added to model heights in UpdateVert.
	/// </summary>
	private float vOffset;
	public List<GameObject> gameObjects = new List<GameObject>();
	public List<GameTriangle> gameTriangles = new List<GameTriangle>();
	public List<int[]> pixels = new List<int[]>();
	public bool mouseOver;
	public List<int> verts = new List<int>();

	public float evaporation;
	public Dictionary<FluidSystem, FluidVert> fluidVerts = new Dictionary<FluidSystem, FluidVert>();
	public class FluidVert {public float amount; public Vector3 flow;}

	/// <summary>
	/// Orders triangles by the angle around local Y of the vertex that follows this one in each
	/// triangle, which gives a fan order. Adding 2π puts every key in (π, 3π]. SortedList.Add
	/// throws ArgumentException if two triangles produce the same angle.
	/// </summary>
	public void SortTriangles(){
		SortedList<float, GameTriangle> sortedList = new SortedList<float, GameTriangle>();
		foreach(GameTriangle gameTriangle in gameTriangles){
			GameVert[] gameVerts = gameTriangle.GetGameVerts();
			int me = 0;
			for(int i = 0; i < 3; i++){
				if(gameVerts[i] == this) me = i;
			}
			GameVert next = gameVerts[(me + 1) % 3];
			Vector3 localPos = transform.worldToLocalMatrix.MultiplyPoint(next.transform.position);
			float angle = Mathf.Atan2(localPos.x, localPos.z) + Mathf.PI * 2;
			sortedList.Add(angle, gameTriangle);
		}
		gameTriangles = sortedList.Values.ToList();
	}

	/// <summary>
	/// A vertex above sea level gets ao 1. A sea-level vertex starts at 0 and moves toward 1 by the
	/// planet interpolator for each raised neighbour. For example, an interpolator of 0.5 with two
	/// raised neighbours gives 0.5, then 0.75. The result goes to cubeAo channel 0.
	/// </summary>
	public void UpdateAo(){
		float aoIter = GetComponentInParent<Planet>().aoIterpolator;
		ao = 0;
		List<GameVert> neighbours = GetNeighbours(2);
		if(height == 0){
			foreach(GameVert neighbour in neighbours){
				if(neighbour.height > 0) ao = Mathf.Lerp(ao, 1, aoIter);
			}
		}else{
			ao = 1;
		}
		GetComponentInParent<TileManager>().cubeAo.SetVerts(verts, ao, 0);
	}

	/// <summary>
	/// Snow is Clamp01(polarity·2 + relProg² − 1.2 ± 0.2 noise). For example, polarity 0.5 at
	/// maxHeight gives 0.8 ± 0.2, so repeated calls can write different values to channel 3.
	/// </summary>
	public void UpdateSnow(){
		float relProg = (float)height / GetComponentInParent<Planet>().maxHeight;
		float snow = Mathf.Clamp01(polarity * 2 + relProg * relProg - 1.2f + UnityEngine.Random.Range(-0.2f, 0.2f));
		GetComponentInParent<TileManager>().cubeAo.SetVerts(verts, snow, 3);
	}

	/// <summary>
	/// Writes each model vertex's normal Y and its height in this vertex's local space, plus 0.25
	/// per height step, into uv3. localToTile maps mesh-local points into this transform's space.
	/// </summary>
	private void UpdateVertexAo(){
		foreach(GameObject model in gameObjects){
			MeshFilter[] meshFilters = model.GetComponentsInChildren<MeshFilter>();
			foreach(MeshFilter meshFilter in meshFilters){
				Mesh mesh = meshFilter.mesh;
				Vector3[] normals = mesh.normals;
				Vector2[] aos = new Vector2[mesh.vertexCount];
				Matrix4x4 localToTile = transform.worldToLocalMatrix * meshFilter.transform.localToWorldMatrix;
				for(int i = 0; i < mesh.vertexCount; i++){
					Vector3 vert = localToTile.MultiplyPoint3x4(mesh.vertices[i]);
					aos[i] = new Vector2(normals[i].y, vert.y + height * 0.25f);
				}
				mesh.uv3 = aos;
			}
		}
	}

	/// <summary>
	/// Destroys each model's mesh instance along with the model, then queues every adjacent
	/// triangle on TerrainGenerator so it gets rebuilt.
	/// </summary>
	public void ClearVert(){
		foreach(GameObject gameObject in gameObjects){
			MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
			foreach(MeshFilter meshFilter in meshFilters){
				Destroy(meshFilter.mesh);
			}
			Destroy(gameObject);
		}
		gameObjects.Clear();
		foreach(GameTriangle gameTriangle in gameTriangles){
			GetComponentInParent<TerrainGenerator>().trianglesToUpdate.Add(gameTriangle);
		}
	}

	/// <summary>
	/// Returns true when the brush or the height changes. count is the size of the edited area and
	/// divides the volume of each sound. brush and height are assigned only at the end, so every
	/// earlier line reads the old values.
	/// </summary>
	public bool SetVert(Brush inBrush, int newHeight, int count){
		bool update = false;
		Brush newBrush = inBrush.GetLinkedBrush(this);
		Planet planet = GetComponentInParent<Planet>();
		// Any height below 1 becomes sea level with the default brush, whatever brush was passed
		// in.
		if(newHeight < 1){
			newBrush = planet.brushSet.defaultBrush;
			newHeight = 0;
		}
		Color vis = Color.black;
		float relHeight = (float)height / planet.maxHeight;
		float heightDiff = newHeight - height;
		// For example, going from height 2 to 3 with a maxHeight of 10 gives a pitch of 1 + 0.16 +
		// 0.1 = 1.26.
		float pitch = 1 + relHeight * 0.8f + heightDiff * 0.1f;
		inBrush.audioSource.pitch = pitch;
		brush.audioSource.pitch = pitch;
		if(inBrush != brush){
			brush.audioSource.PlayOneShot(brush.outAudio, 0.5f / count);
			inBrush.audioSource.PlayOneShot(inBrush.inAudio, 0.5f / count);
			vis.a = 1;
			vis.b = 1;
		}else{
			if(newHeight > height){
				brush.audioSource.PlayOneShot(brush.upAudio, 0.5f / count);
			}
			if(newHeight < height){
				brush.audioSource.PlayOneShot(brush.downAudio, 0.5f / count);
			}
		}
		if(brush != newBrush || height != newHeight){
			GetComponentInParent<TerrainGenerator>().vertsToUpdate.Add(this);
			// Debris moves to the current top and is emitted first in the new brush's colours,
			// then in the old ones, which stay set afterwards.
			planet.debris.transform.SetParent(transform, false);
			planet.debris.transform.localPosition = Vector3.up * height * 0.25f;
			planet.debris.startColor = newBrush.debrisColor;
			planet.dust.startColor = newBrush.dustColor;
			planet.debris.Emit(UnityEngine.Random.Range(3, 6));
			planet.dust.Emit(UnityEngine.Random.Range(2, 3));
			planet.debris.startColor = brush.debrisColor;
			planet.dust.startColor = brush.dustColor;
			planet.debris.Emit(UnityEngine.Random.Range(3, 6));
			planet.dust.Emit(UnityEngine.Random.Range(2, 3));
			update = true;
		}
		if(height != newHeight){
			vis.a = 1;
		}
		// r and g hold the new and old heights at 0.025 per step, and b marks a brush swap.
		vis.r = (newHeight * 0.25f) / 10;
		vis.g = (height * 0.25f) / 10;
		vis.a = 1;
		GetComponentInParent<TileManager>().cubeClick.SetVerts(verts, vis);
		brush = newBrush;
		height = newHeight;
		return update;
	}

	/// <summary>
	/// Rebuilds this vertex's visuals and physics from brush and height. A default brush forces
	/// height 0, and a height below 1 forces the default brush. One model per VertMaterial is
	/// requested and placed at 0.25 per step plus vOffset. Cube channel 2 then gets the top height,
	/// and AoCamera is flagged. UpdateVertexAo runs last among the model steps because it reads the
	/// final height.
	/// </summary>
	public void UpdateVert(){
		if(brush == GetComponentInParent<Planet>().brushSet.defaultBrush) height = 0;
		if(height < 1){
			brush = GetComponentInParent<Planet>().brushSet.defaultBrush;
			height = 0;
		}
		foreach(GameObject gameObject in gameObjects){
			Destroy(gameObject);
		}
		gameObjects.Clear();
		GetComponentInParent<TileManager>().cubeLand.SetVerts(verts, brush.color);
		if(brush != null){
			foreach(VertMaterial vertMaterial in brush.vertMaterials){
				Brush[] blockBrushes = {brush};
				int[] blockHeights = {height};
				GameObject model = vertMaterial.moduleDealer.GetColoredModule(new int[]{vertMaterial.type}, transform, Vector3.up * (0.25f * height), blockBrushes, blockHeights, true);
				if(model != null){
					model.transform.parent = transform;
					model.transform.localPosition = Vector3.up * (0.25f * height + vOffset);
					model.transform.localRotation = Quaternion.identity;
					model.transform.localScale = Vector3.one;
					gameObjects.Add(model);
				}
			}
		}
		GetComponentInParent<TileManager>().cubeAo.SetVerts(verts, (height * 0.25f + brush.heightOffset) / 10, 2);
		GetComponentInParent<AoCamera>().update = true;
		CapsuleCollider collider = GetComponent<CapsuleCollider>();
		// For example, height 4 and radius 0.5 give a collider height of 2 and a centre y of 0.5,
		// so the lower cap's centre sits at the local origin.
		collider.height = height * 0.25f + collider.radius * 2 + brush.heightOffset * 0;
		collider.center = Vector3.up * (collider.height * 0.5f - collider.radius);
		foreach(GameVert neighbour in GetNeighbours(2)){
			neighbour.UpdateAo();
		}
		UpdateVertexAo();
		UpdateSnow();
		UpdateTransform();
	}

	/// <summary>
	/// Paints the selected brush over the area. When this vertex already uses that brush or a
	/// linked one, or sits at sea level, the area is raised to at least one above its lowest
	/// height, capped at maxHeight. For example, heights 2, 3, 5 become 3, 3, 5. Otherwise only the
	/// brushes are swapped. When nothing changes, a sound plays at pitch 1.2.
	/// </summary>
	public void LeftClick(){
		Planet planet = GetComponentInParent<Planet>();
		BrushSet brushSet = planet.brushSet;
		List<GameVert> area = GetNeighbours(brushSet.brushSize);
		GetComponentInParent<TileManager>().cubeClick.ResetAllVerts();

		bool update = false;
		if(brush == brushSet.selectedBrush || height == 0 || brushSet.selectedBrush.linkedBrushes.Contains(brush)){
			int lowest = height;
			foreach(GameVert areaVert in area) lowest = Mathf.Min(areaVert.height, lowest);
			int next = lowest + 1;
			next = Mathf.Min(next, planet.maxHeight);
			foreach(GameVert areaVert in area){
				if(areaVert.SetVert(brushSet.selectedBrush, Mathf.Max(areaVert.height, next), area.Count)) update = true;
			}
		}else{
			foreach(GameVert areaVert in area){
				if(areaVert.SetVert(brushSet.selectedBrush, areaVert.height, area.Count)) update = true;
			}
		}

		if(!update){
			AudioSource s = brushSet.GetComponent<AudioSource>();
			s.pitch = 1.2f;
			s.PlayOneShot(s.clip);
		}
	}

	/// <summary>
	/// Caps the area at one below its highest height and keeps each vertex's brush. For example,
	/// heights 1, 3, 3 become 1, 2, 2. A vertex reaching 0 gets the default brush in SetVert. When
	/// nothing changes, a sound plays at pitch 0.8.
	/// </summary>
	public void RightClick(){
		BrushSet brushSet = GetComponentInParent<Planet>().brushSet;
		List<GameVert> area = GetNeighbours(brushSet.brushSize);
		GetComponentInParent<TileManager>().cubeClick.ResetAllVerts();
		int maxHeight = 0;
		foreach(GameVert areaVert in area) maxHeight = Mathf.Max(areaVert.height, maxHeight);
		int next = maxHeight - 1;

		bool update = false;
		foreach(GameVert areaVert in area){
			if(areaVert.SetVert(areaVert.brush, Mathf.Min(areaVert.height, next), area.Count)) update = true;
		}

		if(!update){
			AudioSource s = brushSet.GetComponent<AudioSource>();
			s.pitch = 0.8f;
			s.PlayOneShot(s.clip);
		}
	}

	/// <summary>
	/// Range 0 returns an empty list and range 1 returns only this vertex. Each further step adds
	/// the unvisited vertices of triangles touching the previous ring. Range 2 therefore holds this
	/// vertex and its direct neighbours.
	/// </summary>
	public List<GameVert> GetNeighbours(int range){
		List<GameVert> area = new List<GameVert>();
		if(range == 0) return area;
		if(range == 1){
			area.Add(this);
			return area;
		}

		List<GameVert> layer = new List<GameVert>();
		layer.Add(this);
		for(int i = 0; i < range - 1; i++){
			List<GameVert> newLayer = new List<GameVert>();
			foreach(GameVert gameVert in layer){
				foreach(GameTriangle gameTriangle in gameVert.gameTriangles){
					foreach(GameVert vert in gameTriangle.GetGameVerts()){
						if(!area.Contains(vert)){
							newLayer.Add(vert);
							area.Add(vert);
						}
					}
				}
			}
			layer = newLayer;
		}
		return area;
	}

	/// <summary>
	/// Sets the horizontal scale to the mean world distance to neighbours, dividing by count − 1 to
	/// leave out this vertex.
	/// </summary>
	private void UpdateTransform(){
		List<GameVert> neighbours = GetNeighbours(2);
		float scale = 0;
		foreach(GameVert neighbour in neighbours){
			Vector3 pos = transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * height * 0.25f);
			Vector3 posN = neighbour.transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * height * 0.25f);
			if(neighbour != this){
				scale += Vector3.Magnitude(pos - posN);
			}
		}
		scale /= (neighbours.Count - 1);
		transform.localScale = new Vector3(scale, 1, scale);
	}

	/// <summary>
	/// Placed at its mesh vertex and pointed along the normal, with a random spin. The 90° X turn
	/// makes local Y the normal. vOffset is the mean neighbour projection onto this vertex's radial
	/// direction, minus its own radius, times 0.3. For example, a radius of 10 with neighbours
	/// projecting to 9.8 gives −0.06.
	/// </summary>
	private void SetupTransform(){
		transform.localPosition = mesh.vertices[vert];
		transform.LookAt(transform.position + transform.parent.localToWorldMatrix.MultiplyVector(mesh.normals[vert]));
		transform.Rotate(new Vector3(0, 0, UnityEngine.Random.value * 360));
		transform.Rotate(new Vector3(90, 0, 0));
		List<GameVert> neighbours = GetNeighbours(2);
		float scale = 0;
		Vector3 localDir = mesh.vertices[vert].normalized;
		foreach(GameVert neighbour in neighbours){
			if(neighbour != this){
				scale += Vector3.Magnitude(mesh.vertices[vert] - mesh.vertices[neighbour.vert]);
				vOffset += Vector3.Dot(mesh.vertices[neighbour.vert], localDir);
			}
		}
		scale /= (neighbours.Count - 1);
		vOffset /= (neighbours.Count - 1);
		vOffset -= mesh.vertices[vert].magnitude;
		vOffset *= 0.3f;
		transform.localScale = new Vector3(scale, 1, scale);
	}

	/// <summary>
	/// Publishes the click point, 0.1 above the top, and the click time to shaders. clickMagnitude
	/// is −1 for the left button and 1 otherwise.
	/// </summary>
	private void ClickEffect(PointerEventData eventData, int oldHeight){
		Planet planet = GetComponentInParent<Planet>();
		Vector3 pos = transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * (height * 0.25f + 0.1f));
		Shader.SetGlobalVector("_ClickPos", pos);
		Shader.SetGlobalFloat("_ClickTime", Time.time);
		planet.clickMagnitude = eventData.pointerId != -1 ? 1 : -1;
	}

	/// <summary>
	/// Clicks that end a drag are ignored. ClickEffect runs after the edit, so it uses the new
	/// height.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData){
		if(!eventData.dragging){
			int oldHeight = height;
			if(eventData.pointerId == -1){
				LeftClick();
			}
			if(eventData.pointerId == -2){
				RightClick();
			}
			ClickEffect(eventData, oldHeight);
		}
	}

	/// <summary>
	/// Channel 1 of cubeAo carries the hover highlight.
	/// </summary>
	private void ShowHighlight(bool show){
		GetComponentInParent<TileManager>().cubeAo.SetVerts(verts, show ? 1 : 0, 1);
		mouseOver = show;
	}

	/// <summary>
	/// _HoverRad uses the X scale, which is the mean spacing to neighbours.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData){
		List<GameVert> area = GetNeighbours(GetComponentInParent<Planet>().brushSet.brushSize);
		foreach(GameVert areaVert in area){
			areaVert.ShowHighlight(true);
		}
		Shader.SetGlobalVector("_HoverPos", transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * height * 0.25f));
		Shader.SetGlobalFloat("_HoverRad", transform.localScale.x);
		GetComponentInParent<Planet>().hoverVert = this;
	}

	/// <summary>
	/// Clears the area for the current brush size. If the size changed since enter, the cleared set
	/// can differ from the highlighted one.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData){
		List<GameVert> area = GetNeighbours(GetComponentInParent<Planet>().brushSet.brushSize);
		foreach(GameVert areaVert in area){
			areaVert.ShowHighlight(false);
		}
		Shader.SetGlobalVector("_HoverPos", Vector3.zero);
		Shader.SetGlobalFloat("_HoverRad", 0);
		GetComponentInParent<Planet>().hoverVert = null;
	}

	public void DebugDrawFlow(){
		foreach(FluidVert fluidVert in fluidVerts.Values){
			Vector3 start = transform.position + transform.up * 0.1f;
			Vector3 end = start + transform.parent.localToWorldMatrix.MultiplyVector(fluidVert.flow);
			Debug.DrawLine(start, end, Color.blue);
		}
	}

	public void UpdateFlow(){
		foreach(FluidVert fluidVert in fluidVerts.Values){
			fluidVert.flow *= 0;
		}
	}

	/// <summary>
	/// A sea-level vertex evaporates water at (1 − polarity/2) of its amount, and a land vertex
	/// pulls clouds back at (0.5 + height/2). The target is scaled by 0.01, eased 10% per frame and
	/// clamped so no more than the existing amount moves. For example, water 5 with polarity 0
	/// gives a target of 0.05. Both planet flows must be keys in fluidVerts, or the lookup throws.
	/// </summary>
	void Evaporate(){
		Planet planet = GetComponentInParent<Planet>();
		FluidVert water = fluidVerts[planet.waterFlow];
		FluidVert clouds = fluidVerts[planet.cloudFlow];
		float magnitude = 0;
		if(height == 0){
			magnitude = (1 - polarity * 0.5f) * water.amount;
		}else{
			magnitude = -(0.5f + height * 0.5f) * clouds.amount;
		}
		magnitude *= 0.01f;
		evaporation = Mathf.Lerp(evaporation, magnitude, 0.1f);
		evaporation = Mathf.Clamp(evaporation, -clouds.amount, water.amount);
		water.amount -= evaporation * Time.deltaTime;
		clouds.amount += evaporation * Time.deltaTime;
	}

	void Awake(){
		seed = UnityEngine.Random.value;
	}

	public void Setup(){
		// Must run before SetupTransform, which reads this mesh.
		mesh = transform.parent.GetComponent<MeshFilter>().mesh;
		SetupTransform();
	}

	void OnMouseOver(){

	}

	void Start(){
	}

	void Update(){
	}

	void LateUpdate() {
		Evaporate();
	}
}
