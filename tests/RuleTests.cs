/*
 * Pins down the rules the jobs rest on by calling tile, edge, fluid, camera and mesh methods
 * directly. The constructor runs one frame, so every test starts with the scene built. Most tests
 * force brushes, heights, link weights, fluid amounts or the frame step first, which makes the
 * expected numbers exact. The helpers prepare tile 0's area, give grass a test dealer whose pieces
 * are fully known, rebuild one tile, and collect the merged renderers by material name, so the
 * piece-stacking rules can be counted.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The rules and branches the jobs rest on.</summary>
public class RuleTests {
	readonly PlanetScene s = new PlanetScene();
	BrushSet Set => s.brushes.GetComponent<BrushSet>();
	AudioSource ClickSound => s.brushes.GetComponent<AudioSource>();

	/// <summary>
	/// Runs one frame so the tiles, fluids and cube maps exist before any test touches them.
	/// </summary>
	public RuleTests() => s.Frame();

	// Tile 0 and its five neighbours, with the given brush and heights.
	List<GameVert> Area(Brush brush, params int[] heights) {
		// GetNeighbours(2) gives tile 0 and its five neighbours, so heights needs six values;
		// fewer throws IndexOutOfRangeException at heights[i].
		List<GameVert> area = s.Tile(0).GetNeighbours(2);
		for (int i = 0; i < area.Count; i++) {
			area[i].brush = brush;
			area[i].height = heights[i];
		}
		return area;
	}

	[Fact]
	public void LeftClickRaisesToOneAboveTheLowestUpToMaxHeightOrOnlyRepaints() {
		Set.brushSize = 2;
		Set.selectedBrush = s.grass;
		// Weights 1 and 0 make grass always pick itself, so the painted brush is known.
		s.grass.probablility = 1;
		s.snow.probablility = 0;
		List<GameVert> area = Area(s.grass, 2, 3, 5, 3, 3, 3);
		s.Tile(0).LeftClick();
		// The lowest height is 2, so every tile below 3 is raised to 3: only the first changes,
		// and the 5 is left alone.
		Assert.Equal(new[] { 3, 3, 5, 3, 3, 3 }, area.Select(t => t.height));

		// At height 4 nothing is raised, since 4 is the maximum here, but the snow tiles are
		// repainted with the selected grass and the click sounds at pitch 1.
		Area(s.snow, 4, 4, 4, 4, 4, 4);
		s.Tile(0).LeftClick();
		Assert.All(area, t => Assert.Equal(4, t.height));
		Assert.All(area, t => Assert.Same(s.grass, t.brush));
		Assert.Equal(1, ClickSound.pitch);
		s.Tile(0).LeftClick();
		// Repeating the click on an area that is already grass at the top level sounds at pitch
		// 1.2.
		Assert.Equal(1.2f, ClickSound.pitch, 5);

		Set.selectedBrush = s.river;
		Area(s.grass, 2, 3, 0, 1, 1, 1);
		// A river brush leaves every height as it was and repaints the tiles above 0; the tile at
		// 0 is not checked.
		s.Tile(0).LeftClick();
		Assert.Equal(new[] { 2, 3, 0, 1, 1, 1 }, area.Select(t => t.height));
		Assert.All(area.Where(t => t.height > 0), t => Assert.Same(s.river, t.brush));
	}

	[Fact]
	public void RightClickLowersToOneBelowTheHighestAndBareTilesTakeTheDefaultBrush() {
		Set.brushSize = 2;
		List<GameVert> area = Area(s.grass, 4, 2, 4, 4, 1, 4);
		s.Tile(0).RightClick();
		// The highest height is 4, so each tile at 4 drops to 3, while the 2 and the 1 stay.
		Assert.Equal(new[] { 3, 2, 3, 3, 1, 3 }, area.Select(t => t.height));

		Set.brushSize = 1;
		s.Tile(0).height = 1;
		// With size 1 the area is the tile alone: 1 drops to 0, and the bare tile takes the
		// default sea brush.
		s.Tile(0).RightClick();
		Assert.Equal(0, s.Tile(0).height);
		Assert.Same(s.sea, s.Tile(0).brush);
		Assert.Equal(1, ClickSound.pitch);
		s.Tile(0).RightClick();
		// Lowering a tile already at 0 changes nothing and sounds at pitch 0.8.
		Assert.Equal(0.8f, ClickSound.pitch, 5);
	}

	[Fact]
	public void NeighbourRingsGrowByTilesSharingATriangle() {
		GameVert tile = s.Tile(0);
		// The rings grow 0, 1, 6, 11: nothing, the tile itself, its five triangle-sharing
		// neighbours, and then five more, leaving one of the twelve tiles outside.
		Assert.Empty(tile.GetNeighbours(0));
		Assert.Equal(new[] { tile }, tile.GetNeighbours(1));
		List<GameVert> ring = tile.GetNeighbours(2);
		Assert.Equal(6, ring.Distinct().Count());
		Assert.Contains(tile, ring);
		Assert.All(ring.Where(t => t != tile), t => Assert.Contains(tile.gameTriangles, tr => tr.GetGameVerts().Contains(t)));
		Assert.Equal(11, tile.GetNeighbours(3).Distinct().Count());
	}

	[Fact]
	public void LinkedBrushIsPickedByWeightAndTheBrushItselfWhenNoneWeighs() {
		s.grass.probablility = 0;
		s.snow.probablility = 0;
		// With every linked weight at 0 the brush falls back to itself on all twelve tiles.
		Assert.All(Enumerable.Range(0, 12), i => Assert.Same(s.grass, s.grass.GetLinkedBrush(s.Tile(i))));
		s.snow.probablility = 1;
		Assert.Same(s.snow, s.grass.GetLinkedBrush(s.Tile(0)));
	}

	// Grass deals, at every level, the pieces of a new dealer: one piece a type, each with the
	// mesh and materials given.
	GameObject[] GrassDealsPieces(string height, Mesh mesh, params Material[] materials) {
		// The piece names follow the pattern that ModuleDealerTests reads: the digits after the
		// first letter are the corner types, and the number after _h is the height in levels.
		var g = new GameObject("Test Dealer");
		GameObject[] pieces = new[] { "100", "110", "111" }.Select(types => {
			var piece = new GameObject("K" + types + "_h" + height + "_0", typeof(MeshFilter), typeof(MeshRenderer));
			piece.GetComponent<MeshFilter>().sharedMesh = mesh;
			piece.GetComponent<MeshRenderer>().sharedMaterials = materials;
			piece.transform.SetParent(g.transform);
			return piece;
		}).ToArray();
		// The HeightMaterial is added to grass and becomes its only height material, so grass
		// deals only from this dealer.
		HeightMaterial always = s.grass.gameObject.AddComponent<HeightMaterial>();
		always.moduleDealer = g.AddComponent<ModuleDealer>();
		always.types = new[] { new HeightMaterial.Ints { middle = 0, ints = new[] { 1 } } };
		s.grass.heightMaterials = new[] { always };
		return pieces;
	}

	void RebuildGrassTile(int height) {
		GameVert tile = s.Tile(0);
		tile.brush = s.grass;
		tile.height = height;
		// Queues the tile for rebuilding; the rebuild happens during the frame that follows.
		s.planet.GetComponent<TerrainGenerator>().vertsToUpdate.Add(tile);
		s.Frame();
	}

	MeshFilter[] Merged(string material) =>
		s.planet.GetComponentsInChildren<MeshRenderer>().Where(r => r.sharedMaterial.name == material).Select(r => r.GetComponent<MeshFilter>()).ToArray();

	[Fact]
	public void TallPiecesSkipTheLevelsTheyFill() {
		// The tile manager's mesh has 12 vertices, so every dealt piece counts 12.
		GrassDealsPieces("2", s.planet.GetComponent<TileManager>().mesh, new Material(Shader.Find("Custom/Land")) { name = "Tall" });
		RebuildGrassTile(4);
		// Levels 0 to 4 take pieces two levels tall at 0, 2 and 4: three pieces of 12 vertices each.
		MeshFilter[] merged = Merged("Tall");
		// Five merged renderers, one per triangle of tile 0, and each holds 3 × 12 = 36 vertices.
		Assert.Equal(5, merged.Length);
		Assert.All(merged, m => Assert.Equal(36, m.mesh.vertexCount));
	}

	[Fact]
	public void EachSubmeshMergesUnderTheMaterialInItsSlotAndAnEmptySlotIsLeftOut() {
		// Setting subMeshCount to 2 before SetTriangles matters: the stub sizes the submesh array
		// there, and index 1 would otherwise be out of range.
		var mesh = new Mesh { vertices = s.planet.GetComponent<TileManager>().mesh.vertices, subMeshCount = 2 };
		mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
		mesh.SetTriangles(new[] { 3, 4, 5, 6, 7, 8 }, 1);
		Material top = new Material(Shader.Find("Custom/Land")) { name = "Top" }, side = new Material(Shader.Find("Custom/Land")) { name = "Side" };
		GameObject[] pieces = GrassDealsPieces("1", mesh, top, side);
		// Top indices come first and Side indices second, in that order.
		int[] Indices() => Merged("Top").Concat(Merged("Side")).Select(m => m.mesh.triangles.Length).ToArray();
		// Levels 0 and 1 take a piece each, in each of the tile's five triangles.
		RebuildGrassTile(1);
		// Two levels of one piece give each Top renderer 2 × 3 = 6 indices and each Side renderer
		// 2 × 6 = 12, five of each.
		Assert.Equal(new[] { 6, 6, 6, 6, 6, 12, 12, 12, 12, 12 }, Indices());

		// A null first slot leaves that submesh out, so only the five Side renderers remain.
		foreach (GameObject piece in pieces) piece.GetComponent<MeshRenderer>().sharedMaterials = new[] { null, side };
		RebuildGrassTile(1);
		Assert.Equal(new[] { 12, 12, 12, 12, 12 }, Indices());
	}

	[Fact]
	public void ABridgeJoinsTwoRiverTrianglesAcrossTheOddCorner() {
		s.Press(GameObject.Find("River Button"));
		// Paints rivers on tiles 0, 7 and 11, one frame each, so each paint is rebuilt before the
		// next.
		foreach (int i in new[] { 0, 7, 11 }) {
			s.Click(s.Tile(i).gameObject, -1);
			s.Frame();
		}
		GameTriangle Triangle(params int[] verts) => s.Tile(0).gameTriangles.Single(t => verts.All(t.verts.Contains));
		// Triangles 0-10-11 and 0-7-10 share the edge 0-10; the first is bridged to the second,
		// both triggers sit at the same height, and exactly one Bridge renderer is built.
		GameTriangle bridged = Triangle(0, 10, 11), other = Triangle(0, 7, 10);
		Assert.Equal(new[] { other }, bridged.bridgeTriangles);
		Assert.Equal(other.bridgeTriggers.Values.Single().height, bridged.bridgeTriggers.Values.Single().height);
		Assert.Single(s.planet.GetComponentsInChildren<MeshRenderer>(), r => r.sharedMaterial.name == "Bridge");
	}

	[Fact]
	public void EdgeFlowIsClampedToTheSourceAndWhatLeavesOneTileReachesTheOther() {
		// The amounts moved below show a frame step of 0.5.
		SceneManager.RunFrame(0.5f);
		var fluid = new GameObject("Fluid").AddComponent<FluidSystem>();
		var from = new GameVert.FluidVert { amount = 1 };
		var to = new GameVert.FluidVert { amount = 2 };
		var edge = new GameEdge { direction = Vector3.right };
		edge.fluidEdges.Add(fluid, new GameEdge.FluidEdge { fSystem = fluid, fluidVerts = new[] { from, to }, flow = 5 });
		edge.ExecuteFlow();
		// Flow 5 is clamped to the source's amount of 1, and 1 × 0.5 = 0.5 moves: from drops to
		// 0.5, to rises to 2.5, and to takes the edge direction as its flow.
		Assert.Equal(1, edge.fluidEdges[fluid].flow);
		Assert.Equal(0.5f, from.amount, 5);
		Assert.Equal(2.5f, to.amount, 5);
		Assert.Equal(Vector3.right, to.flow);

		edge.fluidEdges[fluid].flow = -5;
		edge.ExecuteFlow();
		// A negative flow draws from the second pool, which holds 2.5, so -5 is clamped to -2.5;
		// 1.25 moves back, giving 1.75 and 1.25.
		Assert.Equal(-2.5f, edge.fluidEdges[fluid].flow);
		Assert.Equal(1.75f, from.amount, 5);
		Assert.Equal(1.25f, to.amount, 5);
	}

	[Fact]
	public void EvaporationIsClampedToWhatEachPoolHolds() {
		s.planet.GetComponent<TileManager>().enabled = false;
		GameVert sea = s.Tile(0), land = s.Tile(1);
		sea.fluidVerts[s.Planet.waterFlow].amount = 0.5f;
		sea.evaporation = 100;
		land.height = 2;
		land.fluidVerts[s.Planet.cloudFlow].amount = 0.25f;
		land.evaporation = -100;
		s.Frame();
		// Sea evaporation of 100 is clamped to the 0.5 of water held, and with a frame step of
		// 1/60 the water drops by 0.5 / 60.
		Assert.Equal(0.5f, sea.evaporation);
		Assert.Equal(0.5f - 0.5f / 60, sea.fluidVerts[s.Planet.waterFlow].amount, 5);
		// Negative evaporation draws from the clouds instead, clamped to the 0.25 the land tile
		// holds.
		Assert.Equal(-0.25f, land.evaporation);
		Assert.Equal(0.25f - 0.25f / 60, land.fluidVerts[s.Planet.cloudFlow].amount, 5);
	}

	[Fact]
	public void ButtonsStackCentredAndEachClickHasItsPitch() {
		UiButton[] buttons = s.sizes.GetComponentsInChildren<UiButton>();
		// The three size buttons sit 40 apart around the centre, inside a panel 110 tall.
		Assert.Equal(new[] { -40f, 0, 40 }, buttons.Select(b => b.GetComponent<RectTransform>().anchoredPosition3D.y));
		Assert.Equal(110, s.sizes.GetComponent<RectTransform>().sizeDelta.y);
		float[] pitches = buttons.Select(b => {
			s.Press(b.gameObject);
			return s.sizes.GetComponent<AudioSource>().pitch;
		}).ToArray();
		// Button pitches fall by thirds in child order: 1, 2/3 and 1/3.
		Assert.Equal(new[] { 1, 2 / 3f, 1 / 3f }, pitches, new Close());
	}

	class Close : IEqualityComparer<float> {
		public bool Equals(float a, float b) => Mathf.Abs(a - b) < 1e-5f;
		/// <summary>
		/// A constant hash sends every comparison to Equals, which allows a gap of 1e-5.
		/// </summary>
		public int GetHashCode(float f) => 0;
	}

	[Fact]
	public void CameraDragModesFollowTheButtonAndAltAndStayClamped() {
		Transform grab = s.grab.transform, pivot = s.pivot.transform;
		EventCamera camera = s.mainCamera.GetComponent<EventCamera>();
		GameObject tile = s.Tile(7).gameObject;
		s.Drag(tile, -3, 0, 40, 1);
		Assert.Equal(18, pivot.localEulerAngles.x, 3);
		s.Drag(tile, -3, 0, -400, 1);
		// Middle drags tilt the pivot and stay within 5 to 80 degrees; a drag of -400 or 400 lands
		// on a limit.
		Assert.Equal(80, pivot.localEulerAngles.x, 3);
		s.Drag(tile, -3, 0, 400, 1);
		Assert.Equal(5, pivot.localEulerAngles.x, 3);

		s.Drag(tile, -2, 0, -100, 1);
		s.Frame();
		// A right drag of -100 sets the zoom target to the square root of 2 / (2 × Radius + 1),
		// and a scroll of -2 takes it to 1.
		Assert.Equal(Mathf.Sqrt(2 / (2 * PlanetScene.Radius + 1)), camera.zoomLevelTarget, 5);
		Input.SetAxis("Mouse ScrollWheel", -2);
		s.Frame();
		Assert.Equal(1, camera.zoomLevelTarget);
		Input.SetAxis("Mouse ScrollWheel", 0);

		Input.SetKey("left alt", true);
		s.Drag(tile, -1, 0, 40, 1);
		// With left alt held, a left drag tilts like a middle drag: +40 holds at the 5 minimum,
		// and -40 moves it to 17, so 40 pixels make 12 degrees.
		Assert.Equal(5, pivot.localEulerAngles.x, 3);
		s.Drag(tile, -1, 0, -40, 1);
		Assert.Equal(17, pivot.localEulerAngles.x, 3);
		Quaternion before = grab.rotation;
		// A middle drag across the screen still turns the globe after a frame.
		s.Drag(tile, -3, 30, 0, 1);
		s.Frame();
		Assert.True(Quaternion.Angle(before, grab.rotation) > 0.1f);
	}

	[Fact]
	public void CubeMeshSetsOneChannelOrTheWholeColour() {
		CubeMesh cube = s.planet.GetComponent<TileManager>().cubeAo;
		var verts = new List<int> { 3 };
		cube.SetVerts(verts, new Color(0.1f, 0.2f, 0.3f, 0.4f));
		cube.SetVerts(verts, 0.9f, 2);
		s.Frame();
		// The whole colour is written first and then channel 2, blue, is set to 0.9; the frame
		// applies both before the mesh colours are read.
		Assert.Equal(new Color(0.1f, 0.2f, 0.9f, 0.4f), cube.GetComponent<MeshFilter>().mesh.colors[3]);
	}

	[Fact]
	public void FluidColoursCarryTangentFlowAndAmountOrTheLowQualityValues() {
		FluidSystem water = s.Planet.waterFlow;
		Mesh mesh = water.GetComponent<MeshFilter>().mesh;
		GameVert.FluidVert fluid = s.Tile(2).fluidVerts[water];
		fluid.amount = 0.75f;
		// The flow is set to the mesh tangent at vertex 2, the vertex used for tile 2.
		fluid.flow = (Vector3)mesh.tangents[2];
		water.UpdateFlow();
		Color c = mesh.colors[2];
		// Alpha carries the amount of 0.75, and the flow along the tangent gives 0, 0.5 and 0.5 in
		// r, g and b.
		Assert.Equal(new[] { 0, 0.5f, 0.5f, 0.75f }, new[] { c.r, c.g, c.b, c.a }, new Close());

		water.LowQualityMesh();
		Assert.All(mesh.colors, color => Assert.Equal(1, color.a));
		// Low quality sets every alpha to 1 and zeroes both parts of every uv2.
		Assert.All(mesh.uv2, uv => Assert.Equal(Vector2.zero.x, uv.x + uv.y));
	}

	[Fact]
	public void CubeMapsAreThePowerOfTwoThatHoldsTheTiles() {
		// 12 tiles: the AO cube holds at least 6, the cube meshes at least 12 / 8.
		Assert.Equal(8, Shader.GetGlobalTexture("_CubeAo2").width);
		// 12 / 8 = 1.5 needs a width of 2, just as 6 needs 8; both textures were set as shader
		// globals during the constructor's frame.
		Assert.Equal(2, Shader.GetGlobalTexture("_CubeLand").width);
	}
}
