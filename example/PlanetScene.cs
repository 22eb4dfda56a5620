/*
 * Builds the whole game scene in code and then drives it the way a player's mouse would. The
 * constructor seeds the random numbers and creates, in order, the tile mesh, the module dealers,
 * the brushes, the planet, the camera rig and the UI, then loads the scene. The order matters
 * because later builders read what earlier ones made. The public fields keep the built objects so
 * a host can find targets, and Frame advances time. The pointer methods build an event aimed at an
 * object's world position and pass it to the UI event system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds in code the scene that the engine would load from the scene file, loads it, and
/// delivers the player's pointer events to it as the engine's event system does.
/// </summary>
public class PlanetScene {
	/// <summary>
	/// Each frame advances scene time by one sixtieth of a second (about 0.0167 s), so 60 calls of
	/// Frame move Time.time by one second.
	/// </summary>
	const float FrameTime = 1 / 60f;
	/// <summary>
	/// Used as the tile mesh radius, the planet's sphere collider radius and the planet script's
	/// radius, and tripled for the moon's distance, so all of these stay the same size.
	/// </summary>
	public const float Radius = 5;

	/// <summary>
	/// Filled by the Build methods during the constructor, in the order that the constructor calls
	/// them.
	/// </summary>
	public GameObject planet, grab, pivot, mainCamera, brushes, sizes, eventSystem, uiPlanet, moon;
	public Brush sea, grass, snow, river;
	/// <summary>
	/// Looks the component up on every call, so it returns null if the planet has no Planet
	/// component.
	/// </summary>
	public Planet Planet => planet.GetComponent<Planet>();
	/// <summary>
	/// gameVerts is filled by TileManager.Awake when LoadScene runs, so this works only after the
	/// constructor has finished; index i is mesh vertex i, from 0 to 11 for the icosahedron, and
	/// any other index throws from the array.
	/// </summary>
	public GameVert Tile(int index) => planet.GetComponent<TileManager>().gameVerts[index];

	/// <summary>
	/// The same seed gives the same sequence from UnityEngine.Random, so runs with equal commands
	/// repeat.
	/// </summary>
	public PlanetScene(int seed = 1) {
		// Clears the previous scene's roots, time and input, so it must run before any GameObject
		// of this scene is made.
		SceneManager.CreateScene();
		UnityEngine.Random.InitState(seed);
		Mesh tileMesh = Icosahedron(Radius);
		// The dealers come first because the brushes hold references to them.
		BuildDealers(out ModuleDealer land, out ModuleDealer tile, out ModuleDealer riverDealer);
		BuildBrushes(land, tile, riverDealer);
		// BuildPlanet reads the BrushSet made by BuildBrushes, and BuildUi reads the planet's
		// cloud fluid and the moon, so these three calls cannot be reordered.
		BuildPlanet(tileMesh);
		BuildCamera();
		BuildUi(tileMesh);
		// Runs Awake on the active objects, which is when TileManager builds the tiles from the
		// tile mesh; Start waits for the first frame.
		SceneManager.LoadScene();
	}

	public void Frame(int count = 1) {
		// A count of zero or less runs no frame.
		for (int i = 0; i < count; i++) SceneManager.RunFrame(FrameTime);
	}

	/// <summary>
	/// A null parent leaves the object at the root; passing false to SetParent keeps the local pose
	/// unchanged, so the positions set later are relative to the parent.
	/// </summary>
	static GameObject Make(string name, Transform parent, params Type[] components) {
		var g = new GameObject(name, components);
		if (parent) g.transform.SetParent(parent, false);
		return g;
	}

	/// <summary>The tile mesh: twelve corners of an icosahedron, with normals, uvs and tangents.</summary>
	static Mesh Icosahedron(float radius) {
		// t is the golden ratio, about 1.618, and the corners are the cyclic permutations of (0,
		// ±1, ±t), which are the twelve corners of a regular icosahedron.
		float t = (1 + Mathf.Sqrt(5)) / 2;
		var corners = new[] {
			new Vector3(-1, t, 0), new Vector3(1, t, 0), new Vector3(-1, -t, 0), new Vector3(1, -t, 0),
			new Vector3(0, -1, t), new Vector3(0, 1, t), new Vector3(0, -1, -t), new Vector3(0, 1, -t),
			new Vector3(t, 0, -1), new Vector3(t, 0, 1), new Vector3(-t, 0, -1), new Vector3(-t, 0, 1) };
		var normals = new Vector3[12];
		var vertices = new Vector3[12];
		var uv = new Vector2[12];
		var tangents = new Vector4[12];
		for (int i = 0; i < 12; i++) {
			// The normalized corner serves as the normal, and scaling it by radius puts every
			// vertex exactly radius (5) from the centre.
			Vector3 n = normals[i] = corners[i].normalized;
			vertices[i] = n * radius;
			// u maps longitude from the range -π..π to 0..1, and v maps y from -1..1 to 0..1; for
			// example, corner (1, t, 0) normalizes to about (0.526, 0.851, 0), which gives u =
			// 0.75 and v ≈ 0.925.
			uv[i] = new Vector2(Mathf.Atan2(n.x, n.z) / (2 * Mathf.PI) + 0.5f, n.y * 0.5f + 0.5f);
			// The tangent points east, as up × n. No corner lies on the y axis, so the cross
			// product is never zero and normalizing it is well defined.
			Vector3 tangent = Vector3.Cross(Vector3.up, n).normalized;
			tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z, 1);
		}
		// The 60 indices form 20 triangles. TileManager makes one tile for each of the 12 vertices
		// and one triangle for each index triple.
		return new Mesh {
			name = "Tile mesh", vertices = vertices, normals = normals, uv = uv, tangents = tangents,
			triangles = new[] { 0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11, 1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
				3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9, 4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1 } };
	}

	// The missing art: one flat triangle, facing up, inside the unit module triangle.
	static readonly Mesh piece = new Mesh {
		name = "Piece",
		vertices = new[] { new Vector3(0.25f, 0.1f, -0.144f), new Vector3(-0.25f, 0.1f, -0.144f), new Vector3(0, 0.1f, 0.289f) },
		normals = new[] { Vector3.up, Vector3.up, Vector3.up },
		uv = new[] { Vector2.zero, Vector2.zero, Vector2.zero },
		triangles = new[] { 0, 1, 2 } };

	/// <summary>
	/// The name is what Program's show command prints for a material.
	/// </summary>
	static Material NewMaterial(string name, string shader) => new Material(Shader.Find(shader)) { name = name };

	/// <summary>Children are named one digit per slot from the second character, the height digit third from the end.</summary>
	static ModuleDealer Dealer(string name, int slots, Material material, params string[] pieces) {
		// The dealer is a root object, and each piece becomes one of its children.
		GameObject g = Make(name, null, typeof(ModuleDealer));
		foreach (string types in pieces) {
			// The name is the dealer's first letter, then the type digits, then "_h1_0"; for
			// example "Land Dealer" with "110" gives "L110_h1_0", so the slot digits start at the
			// second character and the height digit 1 sits third from the end.
			GameObject p = Make(name[0] + types + "_h1_0", g.transform, typeof(MeshFilter), typeof(MeshRenderer));
			// All children share the single piece mesh and the dealer's one material.
			p.GetComponent<MeshFilter>().sharedMesh = piece;
			p.GetComponent<MeshRenderer>().sharedMaterial = material;
		}
		ModuleDealer dealer = g.GetComponent<ModuleDealer>();
		// The slot count matches the length of the type strings: 3 for "100", 1 for "0".
		dealer.slots = slots;
		dealer.edgeFill = 1;
		return dealer;
	}

	static void BuildDealers(out ModuleDealer land, out ModuleDealer tile, out ModuleDealer river) {
		// Land and river use the same three type patterns but different shaders.
		land = Dealer("Land Dealer", 3, NewMaterial("Land", "Custom/Land"), "100", "110", "111");
		tile = Dealer("Tile Dealer", 1, NewMaterial("Tile", "Custom/Tile"), "0");
		river = Dealer("River Dealer", 3, NewMaterial("River", "Custom/Water"), "100", "110", "111");
		// A river corner, a corner without river and a river corner in a row form a bridge with the
		// river triangle before it around the first corner.
		BridgeMaterial bridge = river.gameObject.AddComponent<BridgeMaterial>();
		bridge.triggerDealer = river;
		// The bridge pieces get their own dealer, whose single child is named "B000_h1_0".
		bridge.bridgeDealer = Dealer("Bridge Dealer", 3, NewMaterial("Bridge", "Custom/Land"), "000");
		bridge.perp = new[] { 1 };
		bridge.opp = new[] { 0 };
		bridge.bridgeMiddle = 0;
		bridge.triggers = new[] { "000" };
		bridge.bridges = new[] { "000" };
	}

	// Types at a corner: 1 while the corner stands above the level, else 0.
	static HeightMaterial AboveLevel(GameObject brush, ModuleDealer dealer) {
		HeightMaterial h = brush.AddComponent<HeightMaterial>();
		h.moduleDealer = dealer;
		h.types = new[] { new HeightMaterial.Ints { middle = 1, ints = new[] { 0, 0, 1 } } };
		return h;
	}

	/// <summary>
	/// The brush object goes under Brushes. When a button is wanted, the button becomes the brush's
	/// first child, and ButtonSet later reads it with GetChild(0).
	/// </summary>
	Brush NewBrush(string name, Color color, bool button) {
		GameObject g = Make(name, brushes.transform, typeof(RectTransform), typeof(Brush));
		if (button) Make(name + " Button", g.transform, typeof(RectTransform), typeof(UiButton)).GetComponent<RectTransform>().sizeDelta = new Vector2(40, 40);
		Brush b = g.GetComponent<Brush>();
		b.color = color;
		// Color times a float scales all four channels, so Grass (0.3, 0.7, 0.2, 1) gets debris
		// colour (0.24, 0.56, 0.16, 0.8).
		b.debrisColor = color * 0.8f;
		b.dustColor = Color.gray;
		// The key is the first letter of the name, for example "G" for Grass.
		b.key = name.Substring(0, 1);
		// Empty lists and arrays, so brush code reads zero entries instead of null. Materials
		// added later with AddComponent are not entered in these arrays here.
		b.linkedBrushes = new List<Brush>();
		b.tileMaterials = new TileMaterial[0];
		b.heightMaterials = new HeightMaterial[0];
		b.vertMaterials = new VertMaterial[0];
		// A single clip object is shared by all four audio fields.
		b.inAudio = b.outAudio = b.upAudio = b.downAudio = new AudioClip { name = name + " Sound" };
		return b;
	}

	void BuildBrushes(ModuleDealer land, ModuleDealer tile, ModuleDealer riverDealer) {
		// The brushes become children of this object in the order they are created.
		brushes = Make("Brushes", null, typeof(RectTransform), typeof(BrushSet), typeof(AudioSource), typeof(UiButtonSet));
		brushes.GetComponent<AudioSource>().clip = new AudioClip { name = "Brush Click" };
		sea = NewBrush("Sea", new Color(0.1f, 0.3f, 0.8f), true);
		sea.heightOffset = -0.1f;
		grass = NewBrush("Grass", new Color(0.3f, 0.7f, 0.2f), true);
		AboveLevel(grass.gameObject, land);
		VertMaterial vertMaterial = grass.gameObject.AddComponent<VertMaterial>();
		vertMaterial.moduleDealer = tile;
		vertMaterial.type = 0;
		// Grass gets three parts: a height material for the land dealer, a vert material of type 0
		// for the tile dealer, and a tile material for the land dealer.
		grass.gameObject.AddComponent<TileMaterial>().moduleDealer = land;
		river = NewBrush("River", new Color(0.2f, 0.5f, 0.9f), true);
		AboveLevel(river.gameObject, riverDealer);
		// Snow grows toward the poles in place of grass: a linked brush, inactive, without a button.
		snow = NewBrush("Snow", Color.white, false);
		AboveLevel(snow.gameObject, land);
		snow.gameObject.AddComponent<VertMaterial>().moduleDealer = tile;
		// Both keys have zero tangents, so the curve eases in and out: an input of 0.25 gives
		// about 0.156 and 0.5 gives 0.5.
		snow.climateProbability = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		snow.probablility = 1;
		// Inactive objects are skipped by LoadScene, so snow is not woken with the rest. It is
		// reached only through grass's linked brushes.
		snow.gameObject.SetActive(false);
		grass.linkedBrushes.Add(snow);

		BrushSet set = brushes.GetComponent<BrushSet>();
		set.defaultBrush = sea;
		set.selectedBrush = sea;
		// Snow is left out of allBrushes and has no button.
		set.allBrushes = new[] { sea, grass, river };
		set.polarBrushes = new Brush[0];
		// Planet.maxHeight reads this cap from the brush set.
		set.MaxHeight = 4;
		// The marker is placed under Sea's button, matching Sea as the selected brush at the
		// start.
		ButtonSet(brushes, "Brush Marker", sea.transform.GetChild(0));
	}

	static void ButtonSet(GameObject g, string markerName, Transform firstButton) {
		UiButtonSet set = g.GetComponent<UiButtonSet>();
		// The marker is created as a child of the first button, so it starts on that button.
		set.marker = Make(markerName, firstButton, typeof(RectTransform));
		set.clip = new AudioClip { name = markerName + " Sound" };
		set.spacing = 10;
	}

	void BuildPlanet(Mesh tileMesh) {
		// TileManager.Awake reads this object's MeshFilter, Planet and BrushSet, so all of them
		// must be set before LoadScene runs.
		planet = Make("Planet", null, typeof(Planet), typeof(TileManager), typeof(TerrainGenerator), typeof(Camera), typeof(AoCamera),
			typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider), typeof(CameraHandle));
		// Fluid copies this mesh, so it has to be assigned before the fluids are made below.
		planet.GetComponent<MeshFilter>().sharedMesh = tileMesh;
		planet.GetComponent<MeshRenderer>().sharedMaterial = NewMaterial("Planet", "Custom/Planet");
		planet.GetComponent<SphereCollider>().radius = Radius;
		planet.GetComponent<Camera>().enabled = false;
		planet.GetComponent<AoCamera>().shader = Shader.Find("Custom/AoReplacement");
		Transform p = planet.transform;
		Make("Atmosphere", p, typeof(Atmosphere), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = NewMaterial("Atmosphere", "Custom/Atmosphere");
		Make("FoliageBouncer", p, typeof(FoliageBouncer));
		// Water spans heights 0 to 0 with density 1. Clouds span heights 0 to 4 with density 0.5.
		FluidSystem water = Fluid("Water", p, 0, 0, 1), clouds = Fluid("Clouds", p, 0, 4, 0.5f);
		// The cubes are created in the order ao, land, click, which is the order they are assigned
		// to the TileManager fields below. Each one names a shader global property.
		CubeMesh[] cubes = { Cube("Cube Ao", p, "_CubeAo"), Cube("Cube Land", p, "_CubeLand"), Cube("Cube Click", p, "_CubeClick") };
		GameObject debris = Make("Debris", p, typeof(ParticleSystem)), dust = Make("Dust", p, typeof(ParticleSystem));
		// At 60 frames a second, debris lives 60 frames and dust lives 120.
		debris.GetComponent<ParticleSystem>().startLifetime = 1;
		dust.GetComponent<ParticleSystem>().startLifetime = 2;
		GameObject orbit = Make("Moon Orbit", p);
		moon = Make("Moon", orbit.transform, typeof(Moon), typeof(MeshRenderer));
		// The orbit parent sits at the planet's centre, so the moon circles at 3 × Radius = 15.
		moon.transform.localPosition = new Vector3(0, 0, Radius * 3);
		moon.GetComponent<MeshRenderer>().sharedMaterial = NewMaterial("Moon", "Standard");
		moon.GetComponent<Moon>().rotationSpeed = 20;
		moon.GetComponent<Moon>().orbitSpeed = 6;

		// The cloud prefab is a root object and stays inactive, so it is never woken.
		// Planet.Start, when hq is set, clones it cloudCount (3) times under the planet and
		// activates each clone.
		GameObject cloudPrefab = Make("Cloud", null, typeof(ParticleSystem), typeof(Cloud));
		ParticleSystem particles = cloudPrefab.GetComponent<ParticleSystem>();
		particles.startLifetime = 2;
		particles.maxParticles = 20;
		cloudPrefab.SetActive(false);

		// TileManager.Awake reads brushSet.defaultBrush, waterFlow and cloudFlow from this script,
		// so these have to be set before LoadScene.
		Planet planetScript = planet.GetComponent<Planet>();
		planetScript.radius = Radius;
		planetScript.waterFlow = water;
		planetScript.cloudFlow = clouds;
		planetScript.brushSet = brushes.GetComponent<BrushSet>();
		planetScript.aoIterpolator = 0.3f;
		planetScript.debris = debris.GetComponent<ParticleSystem>();
		planetScript.dust = dust.GetComponent<ParticleSystem>();
		planetScript.cloudPrefab = cloudPrefab;
		planetScript.cloudCount = 3;
		TileManager tiles = planet.GetComponent<TileManager>();
		tiles.cubeAo = cubes[0];
		tiles.cubeLand = cubes[1];
		tiles.cubeClick = cubes[2];
	}

	static FluidSystem Fluid(string name, Transform parent, int minHeight, int maxHeight, float density) {
		GameObject g = Make(name, parent, typeof(FluidSystem), typeof(MeshFilter), typeof(MeshRenderer));
		// The fluid layer reuses its parent's shared mesh, so the parent must already have a
		// MeshFilter with that mesh.
		g.GetComponent<MeshFilter>().sharedMesh = parent.GetComponent<MeshFilter>().sharedMesh;
		g.GetComponent<MeshRenderer>().sharedMaterial = NewMaterial(name, "Custom/Fluid");
		FluidSystem f = g.GetComponent<FluidSystem>();
		f.minHeight = minHeight;
		f.maxHeight = maxHeight;
		f.density = density;
		f.restSpeed = 0.1f;
		return f;
	}

	static CubeMesh Cube(string name, Transform parent, string shaderName) {
		GameObject g = Make(name, parent, typeof(Camera), typeof(MeshFilter), typeof(CubeMesh));
		g.GetComponent<Camera>().enabled = false;
		CubeMesh cube = g.GetComponent<CubeMesh>();
		cube.shaderName = shaderName;
		cube.defaultColor = Color.black;
		return cube;
	}

	void BuildCamera() {
		// The hierarchy is Rig, then Grab, then Pivot, then Main Camera, with the pivot tilted 30
		// degrees about x.
		GameObject rig = Make("Rig", null);
		grab = Make("Grab", rig.transform);
		pivot = Make("Pivot", grab.transform);
		pivot.transform.localRotation = Quaternion.Euler(30, 0, 0);
		mainCamera = Make("Main Camera", pivot.transform, typeof(Camera), typeof(EventCamera), typeof(Antialiasing), typeof(VignetteAndChromaticAberration));
		// Camera.main finds this object by its tag. Planet.Start and Pointer both go through
		// Camera.main.
		mainCamera.tag = "MainCamera";
		EventCamera eventCamera = mainCamera.GetComponent<EventCamera>();
		// The zoom starts at 0.5 and has a target of 1.
		eventCamera.zoomLevelTarget = 1;
		eventCamera.zoomLevel = 0.5f;
	}

	void BuildUi(Mesh tileMesh) {
		sizes = Make("Sizes", null, typeof(RectTransform), typeof(UiButtonSet), typeof(AudioSource));
		// Makes three 30 by 30 buttons for sizes 1, 2 and 3. The marker starts under "Size 1".
		for (int size = 1; size <= 3; size++) {
			GameObject b = Make("Size " + size, sizes.transform, typeof(RectTransform), typeof(BrushSize), typeof(UiButton));
			b.GetComponent<BrushSize>().size = size;
			b.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 30);
		}
		ButtonSet(sizes, "Size Marker", sizes.transform.GetChild(0));

		GameObject sun = Make("Sun", null, typeof(Light));
		GameObject quality = Make("Quality", null, typeof(RectTransform), typeof(UiQuality), typeof(AudioSource), typeof(Image));
		UiQuality q = quality.GetComponent<UiQuality>();
		q.planet = planet;
		// The cloud layer's renderer and the moon's renderer are the ones UiQuality switches.
		q.renderers = new Renderer[] { Planet.cloudFlow.GetComponent<MeshRenderer>(), moon.GetComponent<MeshRenderer>() };
		q.lights = new[] { sun.GetComponent<Light>() };
		q.on = new Sprite { name = "Quality On" };
		q.off = new Sprite { name = "Quality Off" };
		// The image starts with the "on" sprite.
		quality.GetComponent<Image>().sprite = q.on;
		quality.GetComponent<AudioSource>().clip = new AudioClip { name = "Quality Sound" };

		// Pointer builds every event on this EventSystem.
		eventSystem = Make("EventSystem", null, typeof(EventSystem), typeof(EventWatcher));
		uiPlanet = Make("UI Planet", null, typeof(RectTransform), typeof(CanvasRenderer), typeof(UiPlanet));
		// The UI planet draws the same tile mesh as the planet itself.
		uiPlanet.GetComponent<UiPlanet>().mesh = tileMesh;
		uiPlanet.GetComponent<UiPlanet>().pMat = NewMaterial("UI Planet", "Custom/UiPlanet");
	}

	// Pointer events: -1 left, -2 right, -3 middle, at the tile's point on the screen.
	// The engine starts the scene's components in its first frame, before it takes any input.
	PointerEventData Pointer(GameObject target, int pointerId) {
		// This extra frame runs only before the first event after construction.
		if (Time.frameCount == 0) Frame();
		// No physics raycast is made: the screen point is the target's world position projected by
		// the main camera, and the raycast result names the target directly.
		Vector3 world = target.transform.position;
		return new PointerEventData(eventSystem.GetComponent<EventSystem>()) {
			pointerId = pointerId,
			position = Camera.main.WorldToScreenPoint(world),
			pointerCurrentRaycast = new RaycastResult { gameObject = target, worldPosition = world } };
	}

	/// <summary>
	/// ExecuteHierarchy gives the event to the target or, if the target has no click handler, to
	/// its nearest ancestor that has one.
	/// </summary>
	public void Click(GameObject target, int pointerId) =>
		ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(target, Pointer(target, pointerId), (h, d) => h.OnPointerClick((PointerEventData)d));

	/// <summary>A UI press: the object becomes the selected one and gets a left click.</summary>
	public void Press(GameObject target) {
		PointerEventData data = Pointer(target, -1);
		// The object is selected before the click, so the click handler already sees it as the
		// selected object.
		eventSystem.GetComponent<EventSystem>().SetSelectedGameObject(target);
		ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(target, data, (h, d) => h.OnPointerClick((PointerEventData)d));
	}

	public void Enter(GameObject target) =>
		ExecuteEvents.ExecuteHierarchy<IPointerEnterHandler>(target, Pointer(target, -1), (h, d) => h.OnPointerEnter((PointerEventData)d));

	public void Exit(GameObject target) =>
		ExecuteEvents.ExecuteHierarchy<IPointerExitHandler>(target, Pointer(target, -1), (h, d) => h.OnPointerExit((PointerEventData)d));

	/// <summary>A drag from the target by (dx, dy) pixels over steps frames, one drag event a frame.</summary>
	public void Drag(GameObject target, int pointerId, float dx, float dy, int steps) {
		// The events go in the order initialize, begin, one drag per step, then end, all on one
		// event object whose position accumulates.
		PointerEventData data = Pointer(target, pointerId);
		ExecuteEvents.ExecuteHierarchy<IInitializePotentialDragHandler>(target, data, (h, d) => h.OnInitializePotentialDrag((PointerEventData)d));
		data.dragging = true;
		ExecuteEvents.ExecuteHierarchy<IBeginDragHandler>(target, data, (h, d) => h.OnBeginDrag((PointerEventData)d));
		for (int i = 0; i < steps; i++) {
			// Each step moves by an equal share; for example, dx 90 with 3 steps moves 30 pixels
			// per drag event, 90 in total. With 0 steps no drag event is sent.
			data.delta = new Vector2(dx / steps, dy / steps);
			data.position += data.delta;
			ExecuteEvents.ExecuteHierarchy<IDragHandler>(target, data, (h, d) => h.OnDrag((PointerEventData)d));
			// Only steps − 1 frames run between the drag events, so the frame after the last drag
			// is left to the caller; Program.Run runs it.
			if (i < steps - 1) Frame();
		}
		ExecuteEvents.ExecuteHierarchy<IEndDragHandler>(target, data, (h, d) => h.OnEndDrag((PointerEventData)d));
	}
}
