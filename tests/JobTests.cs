using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>One test a job, through the scene the example builds and the input it delivers.</summary>
public class JobTests {
	/// <summary>
	/// xUnit builds a new JobTests for every Fact, so each test starts from a freshly built scene.
	/// </summary>
	readonly PlanetScene s = new PlanetScene();

	static GameObject Find(string name) => GameObject.Find(name);
	/// <summary>
	/// Counts merged renderers by the name of their first material only, since sharedMaterial is
	/// the first entry of sharedMaterials.
	/// </summary>
	static int ChildrenWithMaterial(GameObject parent, string material) =>
		parent.GetComponentsInChildren<MeshRenderer>().Count(r => r.name == "Combined mesh" && r.sharedMaterial.name == material);

	[Fact]
	public void StartBuildsTilesAndGivesEachItsFirstUpdate() {
		s.Frame();
		TileManager tiles = s.planet.GetComponent<TileManager>();
		Vector3[] vertices = tiles.mesh.vertices;
		// Twelve tiles each lying in five triangles, and the ring counts in RuleTests, match the
		// vertices of an icosahedron; the loop checks the tile at each index against the mesh
		// vertex at the same index.
		Assert.Equal(12, tiles.gameVerts.Length);
		for (int i = 0; i < vertices.Length; i++) {
			GameVert tile = tiles.gameVerts[i];
			Assert.Same(tile, tiles.gameVertsDict[vertices[i]]);
			// Polarity is the absolute height of the unit direction: 1 at a pole, 0 on the
			// equator.
			Assert.Equal(Mathf.Abs(vertices[i].normalized.y), tile.polarity, 5);
			Assert.Equal(0, tile.height);
			Assert.Same(s.sea, tile.brush);
			Assert.Equal(5, tile.gameTriangles.Count);
			Assert.Equal(2, tile.fluidVerts.Count);
			// Each tile stands upright on the sphere, its up axis pointing out along its vertex
			// direction.
			Assert.True(tile.transform.up == vertices[i].normalized);
			// At height 0 the tile's capsule collider is one unit tall.
			Assert.Equal(1, tile.GetComponent<CapsuleCollider>().height, 5);
		}
		Assert.NotNull(s.planet.GetComponentInChildren<Atmosphere>().texture);
		Assert.Equal(3, s.planet.GetComponentsInChildren<Cloud>().Length);
	}

	[Fact]
	public void LeftClickRaisesAndPaintsTheTile() {
		GameVert tile = s.Tile(0);
		s.Press(Find("Grass Button"));
		// The click changes the height at once, as RuleTests shows by calling LeftClick without a
		// frame; the Frame that follows lets the rebuild run before merged renderers, ambient
		// occlusion and debris are checked.
		s.Click(tile.gameObject, -1);
		s.Frame();
		Assert.Equal(1, tile.height);
		// Either result is allowed because grass picks a linked brush by weight and snow is linked
		// to it.
		Assert.Contains(tile.brush, new[] { s.grass, s.snow });
		Assert.Same(tile.transform, Assert.Single(tile.gameObjects).transform.parent);
		Assert.Equal(5, ChildrenWithMaterial(s.planet, "Land"));
		Assert.Equal(1, tile.ao);
		Assert.Equal(0.3f, s.Tile(5).ao, 5);
		Assert.Same(tile.transform, s.Planet.debris.transform.parent);
		Assert.True(s.Planet.debris.particleCount > 0);
		Assert.Equal(1.1f, s.grass.audioSource.pitch, 5);

		// A second left click on the same tile raises it one more level.
		s.Click(tile.gameObject, -1);
		s.Frame();
		Assert.Equal(2, tile.height);

		// A river brush repaints without raising, so the height stays 2 while the land pieces give
		// way to five merged river renderers.
		s.Press(Find("River Button"));
		s.Click(tile.gameObject, -1);
		s.Frame();
		Assert.Equal(2, tile.height);
		Assert.Same(s.river, tile.brush);
		Assert.Empty(tile.gameObjects);
		Assert.Equal(0, ChildrenWithMaterial(s.planet, "Land"));
		Assert.Equal(5, ChildrenWithMaterial(s.planet, "River"));
	}

	[Fact]
	public void RightClickLowersTheTileToTheDefaultBrush() {
		GameVert tile = s.Tile(0);
		s.Press(Find("Grass Button"));
		// Three clicks are queued before one frame; heights change per click, so the tile goes 1,
		// 2 and back to 1.
		s.Click(tile.gameObject, -1);
		s.Click(tile.gameObject, -1);
		s.Click(tile.gameObject, -2);
		s.Frame();
		Assert.Equal(1, tile.height);
		s.Click(tile.gameObject, -2);
		s.Frame();
		// Lowering to 0 drops the painted brush for the default sea brush and removes the tile's
		// pieces.
		Assert.Equal(0, tile.height);
		Assert.Same(s.sea, tile.brush);
		Assert.Empty(tile.gameObjects);
		Assert.Equal(0, ChildrenWithMaterial(s.planet, "Land"));
	}

	[Fact]
	public void HoverHighlightsTheBrushArea() {
		GameVert tile = s.Tile(0);
		s.Enter(tile.gameObject);
		Assert.True(tile.mouseOver);
		Assert.Same(tile, s.Planet.hoverVert);
		// The hover radius global equals the tile's scale and goes back to 0 on exit; Shader
		// globals are static, so this exact comparison depends on nothing else writing _HoverRad
		// in between.
		Assert.Equal(tile.transform.localScale.x, Shader.GetGlobalFloat("_HoverRad"));
		s.Exit(tile.gameObject);
		Assert.False(tile.mouseOver);
		Assert.Null(s.Planet.hoverVert);
		Assert.Equal(0, Shader.GetGlobalFloat("_HoverRad"));
	}

	[Fact]
	public void BrushButtonSelectsItsBrushAndSlidesTheMarker() {
		GameObject button = Find("River Button");
		s.Press(button);
		Assert.Same(s.river, s.brushes.GetComponent<BrushSet>().selectedBrush);
		// The three brush buttons are read in hierarchy order, and only the pressed river button,
		// the third, is on.
		Assert.Equal(new[] { false, false, true }, s.brushes.GetComponentsInChildren<UiButton>().Select(b => b.on));
		Transform marker = s.brushes.GetComponent<UiButtonSet>().marker.transform;
		// The marker is reparented under the pressed button and then slides to it: more than 1
		// away after the first frame, and under 0.01 after 30 more.
		Assert.Same(button.transform, marker.parent);
		s.Frame();
		float first = marker.localPosition.magnitude;
		s.Frame(30);
		Assert.True(first > 1 && marker.localPosition.magnitude < 0.01f);
	}

	[Fact]
	public void SizeButtonWidensTheBrushArea() {
		s.Press(Find("Size 2"));
		Assert.Equal(2, s.brushes.GetComponent<BrushSet>().brushSize);
		Assert.True(Find("Size 2").GetComponent<UiButton>().on);
		s.Press(Find("Grass Button"));
		s.Click(s.Tile(0).gameObject, -1);
		s.Frame();
		var area = s.Tile(0).GetNeighbours(2);
		// With size 2 the area is tile 0 and its five neighbours; every tile in that area rises to
		// 1 and the other six stay at 0.
		Assert.All(s.planet.GetComponent<TileManager>().gameVerts, t => Assert.Equal(area.Contains(t) ? 1 : 0, t.height));
	}

	[Fact]
	public void DragPansTheGlobeAndTheSpinEasesOut() {
		Transform grab = s.grab.transform;
		// Left-drags tile 7 sideways, then checks that the globe keeps turning after release, with
		// a per-frame turn that never grows and reaches 0 within 200 frames.
		s.Drag(s.Tile(7).gameObject, -1, 60, 0, 5);
		float last = float.MaxValue;
		for (int frame = 0; frame < 200; frame++) {
			Quaternion before = grab.rotation;
			s.Frame();
			float turn = Quaternion.Angle(before, grab.rotation);
			Assert.True(turn <= last);
			last = turn;
		}
		Assert.Equal(0, last);
		// The net turn of more than 10 degrees shows that the drag itself moved the globe.
		Assert.True(Quaternion.Angle(Quaternion.identity, grab.rotation) > 10);
	}

	[Fact]
	public void QualitySwitchesLowThenHigh() {
		s.Frame();
		GameObject quality = Find("Quality");
		Renderer atmosphere = s.planet.GetComponentInChildren<Atmosphere>().GetComponent<MeshRenderer>();
		// The water mesh is read once through MeshFilter.mesh, so the later checks see changes
		// made to that same instance.
		Mesh water = s.Planet.waterFlow.GetComponent<MeshFilter>().mesh;
		s.Press(quality);
		s.Frame();
		Assert.Empty(s.planet.GetComponentsInChildren<Cloud>());
		Assert.False(atmosphere.enabled);
		Assert.All(quality.GetComponent<UiQuality>().renderers, r => Assert.False(r.enabled));
		Assert.Equal(LightShadows.None, Find("Sun").GetComponent<Light>().shadows);
		Assert.False(s.mainCamera.GetComponent<Antialiasing>().enabled);
		Assert.False(s.mainCamera.GetComponent<VignetteAndChromaticAberration>().enabled);
		Assert.False(s.planet.GetComponent<TileManager>().hq);
		// Low quality sets every water vertex alpha to 1; after high quality returns, at least one
		// alpha differs from 1 again.
		Assert.All(water.colors, c => Assert.Equal(1, c.a));
		Assert.Equal(0.8f, quality.GetComponent<AudioSource>().pitch, 5);

		s.Press(quality);
		// Two frames are run on the way back, so the clouds have been rebuilt before they are
		// counted.
		s.Frame(2);
		Assert.Equal(3, s.planet.GetComponentsInChildren<Cloud>().Length);
		Assert.True(atmosphere.enabled);
		Assert.All(quality.GetComponent<UiQuality>().renderers, r => Assert.True(r.enabled));
		Assert.Equal(LightShadows.Soft, Find("Sun").GetComponent<Light>().shadows);
		Assert.True(s.mainCamera.GetComponent<Antialiasing>().enabled);
		Assert.True(s.planet.GetComponent<TileManager>().hq);
		Assert.Contains(water.colors, c => c.a != 1);
	}

	[Fact]
	public void WeatherMovesWaterAndCloudsAroundThePlanet() {
		s.Frame();
		GameVert[] tiles = s.planet.GetComponent<TileManager>().gameVerts;
		float Total(FluidSystem f) => tiles.Sum(t => t.fluidVerts[f].amount);
		float water = Total(s.Planet.waterFlow), clouds = Total(s.Planet.cloudFlow);
		Cloud[] cloudObjects = s.planet.GetComponentsInChildren<Cloud>();
		Vector3[] positions = cloudObjects.Select(c => c.transform.position).ToArray();
		s.Frame(300);
		Assert.All(tiles, t => Assert.True(t.evaporation > 0));
		Assert.True(Total(s.Planet.waterFlow) < water - 0.1f);
		// Water and cloud amounts are traded, not lost: over 300 frames water falls by more than
		// 0.1 while the sum of both systems holds to three decimals.
		Assert.Equal(water + clouds, Total(s.Planet.waterFlow) + Total(s.Planet.cloudFlow), 3);
		for (int i = 0; i < cloudObjects.Length; i++) {
			Assert.NotEqual(positions[i], cloudObjects[i].transform.position);
			Assert.True(cloudObjects[i].GetComponent<ParticleSystem>().particleCount > 0);
		}
	}

	[Fact]
	public void ScenePiecesRunEachFrame() {
		Assert.True(s.planet.GetComponent<AoCamera>().update);
		// The ambient occlusion camera is updating at start and has stopped after 61 frames.
		s.Frame(61);
		Assert.False(s.planet.GetComponent<AoCamera>().update);
		// The moon orbit turns 0.1 degrees a frame: 61 frames give 6.1 degrees.
		Assert.Equal(6.1f, Find("Moon Orbit").transform.localEulerAngles.y, 3);
		// The UI planet draws 20 groups of four vertices.
		Assert.Equal(20 * 4, s.uiPlanet.GetComponent<CanvasRenderer>().vertices.Count);
		s.Press(Find("Sea Button"));
		s.Frame();
		// The event watcher reports the last pressed button as the selected object once a frame
		// has run.
		Assert.Same(Find("Sea Button"), s.eventSystem.GetComponent<EventWatcher>().selectedGameObject);
	}
}
