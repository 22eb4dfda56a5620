using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameTriangle
{

    //fields
    public TileManager tileManager;
    public int index;
    [HideInInspector]
    public int[] verts = new int[3];

    private List<GameObject> mergedMeshes = new List<GameObject>();

    public Dictionary<ModuleDealer, BridgeTrigger> bridgeTriggers = new Dictionary<ModuleDealer, BridgeTrigger>(); //the bridge will start here
    public List<GameTriangle> bridgeTriangles = new List<GameTriangle>(); //the bridge triangles that have been placed

    private static float triangleMiddleHeight = 0.8660254f;
    private static Vector3[] triangleCornerDirections = new Vector3[] {
        new Vector3(-triangleMiddleHeight, 0, 0.5f),
        new Vector3(0, 0, -1),
        new Vector3(triangleMiddleHeight, 0, 0.5f),
    };

    public class BridgeTrigger
    {
        public int rotation;
        public int height;
    }

    /// <summary>
    /// Check weather / not the types and vert heights trigger a bridge, add the required triangle
    /// </summary>
    /// <param name="types">array of module types</param>
    /// <param name="height">current height of first check point</param>
    /// <param name="moduleDealer">the current moduleDealer to check, returns this if no bridge</param>
    /// <returns>the moduleDealer to actually get the model from, can be the bridge model</returns>
    ModuleDealer CheckBridgeTrigger(ref int[] types, int height, ModuleDealer moduleDealer, BridgeMaterial bm)
    {
        //check for a weird module type order
        for(int i = 0; i < 3; i++)
        {
            if ( //this vert: perpendicular, opposite: straight, next verts: perpendicular
                bm.perp.Contains(types[(i + 0) % 3]) && 
                bm.opp.Contains(types[(i + 1) % 3]) && 
                bm.perp.Contains(types[(i + 2) % 3])
                ) 
            {
                //save the current trigger for the later triangle
                BridgeTrigger bt = new BridgeTrigger();
                bt.rotation = i;
                bt.height = height;
                //and check if there is a matching triangle in the opposite triangle
                if (bridgeTriggers.ContainsKey(moduleDealer))
                {
                    // This overwrites so only the latest level's trigger per dealer is kept for
                    // neighbours to read.
                    bridgeTriggers[moduleDealer] = bt;
                }
                else
                {
                    bridgeTriggers.Add(moduleDealer, bt);
                }
                //check every triangle of this vert for one without a bridge (zipper logic)
                GameVert gv = tileManager.gameVerts[verts[i]];
                // This stays null if this triangle is not in the vert's list, and the next check
                // dereferences it.
                GameTriangle otherTriangle = null;
                for(int j = 0; j < gv.gameTriangles.Count; j++)
                {
                    if(gv.gameTriangles[j] == this)
                    {
                        // This takes the triangle before this one in the vert's triangle list,
                        // wrapping from the first entry to the last. The bridge is paired only
                        // with that neighbour.
                        otherTriangle = gv.gameTriangles[(j - 1 + gv.gameTriangles.Count) % gv.gameTriangles.Count]; //get the previous one
                        break;
                    }
                }
                // A bridge is placed only if the neighbour already stored a trigger for the same
                // dealer. Otherwise this trigger just waits for the neighbour's next update.
                if (otherTriangle.bridgeTriggers.ContainsKey(moduleDealer))
                {
                    //got it, now shift all the types
                    //first check if it's actually in the correct orientation
                    int otherVertIndex = 2;
                    GameVert[] otherVerts = otherTriangle.GetGameVerts();
                    for(int j = 0; j < 2; j++)
                    {
                        if(otherVerts[j] == gv) { otherVertIndex = j; }
                    }
                    // Only the neighbour whose shared vert sits at its trigger rotation + 2 (mod
                    // 3) qualifies. With rotation 1 the shared vert must be its index 0.
                    if (otherVertIndex == (otherTriangle.bridgeTriggers[moduleDealer].rotation + 2) % 3) //left to bottom
                    {
                        //shift the types
                        //NOTE only shifts up, bottom to left sould also work
                        for (int j = 0; j < bm.bridges.Length; j++)
                        {
                            // This tries neighbour heights from height - bridgeMiddle up to height
                            // - bridgeMiddle + bridges.Length - 1. The first match picks
                            // bridges[j].
                            int bridgeHeight = height - bm.bridgeMiddle + j;
                            if (otherTriangle.bridgeTriggers[moduleDealer].height == bridgeHeight)
                            {
                                bridgeTriangles.Add(otherTriangle);
                                otherTriangle.bridgeTriangles.Add(this);
                                string bridgeString = bm.bridges[j];
                                for (int k = 0; k < 3; k++)
                                {
                                    // This rotates the three-digit bridge string so its first
                                    // digit lands on corner i. With i = 1, types[1] gets digit 0,
                                    // types[2] gets digit 1 and types[0] gets digit 2.
                                    int typeIndex = (k - i + 3) % 3; //rotate!
                                    // Each character must be a single decimal digit, or int.Parse
                                    // throws.
                                    types[k] = int.Parse(bridgeString.Substring(typeIndex, 1));
                                }
                                return bm.bridgeDealer;
                            }
                        }
                    }
                }
                // Only the first rotation matching the perp/opp/perp pattern is considered, even
                // when no bridge was placed.
                break;
            }
        }
        return moduleDealer;
    }

    public void Awake()
    {
        GameVert[] gameVerts = GetGameVerts();
        for (int i = 0; i < 3; i++)
        {
            // This registers corner i of this triangle with the vert as the pair {triangle index,
            // corner}.
            gameVerts[i].pixels.Add(new int[] { index, i }); //push the pixel
        }
    }

    /// <summary>
    /// Gets all three game verts of the triangle
    /// </summary>
    /// <returns>the verts</returns>
    public GameVert[] GetGameVerts()
    {
        GameVert[] gameVerts = new GameVert[3];
        for (int i = 0; i < 3; i ++)
            gameVerts[i] = tileManager.gameVerts[verts[i]];
        return gameVerts;
    }

    static float TriangleMiddleHeight()
    {
        // This gives the same value as the cached triangleMiddleHeight.
        return Mathf.Sqrt(3) / 2; //that's the triangle height itself (1 is the 3-corner radius of the triangle) 
    }

    public void DrawTriangle()
    {
        GameVert[] gameVerts = GetGameVerts();
        for (int i = 0; i < 3; i++)
            Debug.DrawLine(gameVerts[i].transform.position, gameVerts[(i + 1) % 3].transform.position);
    }
    public void DrawOpposites()
    {
        GameVert[] gameVerts = GetGameVerts();
        foreach(GameVert gameVert in gameVerts)
        {
            for (int i = 0; i < gameVert.gameTriangles.Count; i++)
            {
                if (gameVert.gameTriangles[i] == this)
                {
                    gameVert.gameTriangles[(i + 1) % gameVert.gameTriangles.Count].DrawTriangle();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns influences for vert position, check that it's in the triangle! Z pos can also be -, the module will take care of the damn rotation soon...
    /// </summary>
    /// <param name="pos">position from the middle</param>
    /// <returns>influences from each corner</returns>
    static float[] TriangleInfluences(Vector3 pos)
    {
        float[] influences = new float[3];
        for(int i = 0; i < 3; i ++)
        {
            // The corner directions sum to zero, so the three influences always sum to 1 for any
            // position. At the middle each one is 1/3. Influence i grows as pos moves against
            // triangleCornerDirections[i], and it can go negative outside the triangle.
            influences[i] = (triangleMiddleHeight / 3 - Vector3.Dot(pos, triangleCornerDirections[i])) / triangleMiddleHeight;
        }
        return influences;
    }

    List<GameObject> ComposeHeightMaterial(ModuleDealer moduleDealer, Brush[] brushes, GameVert[] gameVerts)
    {
        List<GameObject> composedModules = new List<GameObject>();
        //for river...
        BridgeMaterial bm = moduleDealer.GetComponent<BridgeMaterial>();
        HeightMaterial[] heightMaterials = new HeightMaterial[3];
        // A corner whose brush has no entry for this dealer falls back to the dealer's default
        // height material.
        for(int i = 0; i < 3; i++)//overkill! maybe only one vertice should have the material
        {
            heightMaterials[i] = gameVerts[i].brush.HeightMaterialFromModuleDealer(moduleDealer);
            if(heightMaterials[i]== null) //if the paint material has no record of this ModuleDealer, use the default one
            {
                heightMaterials[i] = moduleDealer.heightMaterial;
            }
        }
        //we're going to try out all possible permutations of the materials
        int typingCount = heightMaterials[0].types.Length * heightMaterials[1].types.Length * heightMaterials[2].types.Length;
        int[,] typeCombos = new int[typingCount, 3];
        for (int i = 0; i < typeCombos.GetLength(0); i++)
        {
            // This walks every combination of type indices as a mixed-radix counter. With type
            // counts 2, 3 and 2 there are 12 combos, and combo 7 is (7%2, (7/2)%3, (7/6)%2) = (1,
            // 0, 1).
            typeCombos[i, 0] = i % heightMaterials[0].types.Length;
            typeCombos[i, 1] = (i / heightMaterials[0].types.Length) % heightMaterials[1].types.Length;
            typeCombos[i, 2] = (i / (heightMaterials[0].types.Length * heightMaterials[1].types.Length)) % heightMaterials[2].types.Length;
        }
        //get the final heights of each corner of the triangle for this material
        int[] heights = new int[3];
        for (int i = 0; i < 3; i++)
        {
            bool vertExcluded = brushes[i].nullifyModuleDealers.Contains(moduleDealer);
            // Corners whose brush nullifies this dealer are treated as height 0 for this material
            // only.
            heights[i] = vertExcluded ? 0 : gameVerts[i].height;
        }
        //and finall the limits of the loop
        int startHeight = Mathf.Min(
            heights[0], 
            Mathf.Min(heights[1], heights[2])
        );
        int endHeight = Mathf.Max(
            heights[0],
            Mathf.Max(heights[1], heights[2])
        );
        //loop through the heights, filling down
        for (int i = startHeight; i <= endHeight; i++)
        {
            int[] imod = new int[3]; //types of the current check point
            GameObject go = null;
            int[] heightMatHeight = new int[3];
            for (int j = 0; j < typingCount; j++)
            {
                for (int l = 0; l < 3; l++)
                {
                    // This offsets the corner's height above the current level by the type's
                    // middle. A corner exactly at level i reads ints[middle]. Clamping then reuses
                    // the first or last entry for corners far above or below.
                    int index = heights[l] - i + heightMaterials[l].types[typeCombos[j, l]].middle;
                    index = Mathf.Clamp(index, 0, heightMaterials[l].types[typeCombos[j, l]].ints.Length - 1);
                    heightMatHeight[l] = index + heights[l]; //for the ambiguity heightmap
                    imod[l] = heightMaterials[l].types[typeCombos[j, l]].ints[index];
                }
                //create new moduleDealer var because bridging might set it to the static bridge module
                ModuleDealer mD = moduleDealer;
                if (bm) //a bridge material is present, check for a bridge to happen
                {
                    // imod may be rewritten in place to the bridge types, and mD may become the
                    // bridge dealer.
                    mD = CheckBridgeTrigger(ref imod, i, mD, bm);
                }
                go = mD.GetColoredModule(imod, tileManager.transform, i * .25f * Vector3.up, brushes, heights, false);
                if (go) //got it, stop evaluating module materials
                {
                    // Setting j past the end stops trying further type combos once a module is
                    // found for this level.
                    j = typingCount;
                }
            }
            if (go)//for calculating the elevated current height
            {
                go.GetComponent<Module>().gameTriangle = this;
                // A module spanning several levels skips those levels, since the loop's own i++
                // adds the last one. A height of 1 advances by exactly one level.
                i += go.GetComponent<Module>().moduleInfo.height - 1;
                composedModules.Add(go);
            }
        }
        return composedModules;
    }

    List<GameObject> MergeModules(List<GameObject> gameObjects)
    {
        List<GameObject> mergedMeshes = new List<GameObject>();
        //collect materials
        Dictionary<Material, List<CombineInstance>> meshDict = new Dictionary<Material, List<CombineInstance>>();
        List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
        foreach(GameObject go in gameObjects)
        {
            meshRenderers.AddRange(go.transform.GetComponentsInChildren<MeshRenderer>());
        }
        foreach(MeshRenderer mr in meshRenderers)
        {
            foreach(Material mat in mr.sharedMaterials)
            {
                if (mat == null) continue;
                if (!meshDict.ContainsKey(mat))
                {
                    meshDict.Add(mat, new List<CombineInstance>());
                }
            }
        }
        //collect meshes in materials
        List<MeshFilter> meshFilters = new List<MeshFilter>();
        foreach (GameObject go in gameObjects)
        {
            meshFilters.AddRange(go.transform.GetComponentsInChildren<MeshFilter>());
        }
        foreach(MeshFilter mf in meshFilters)
        {
            if (mf.sharedMesh == null) continue;
            Material[] mats = mf.GetComponent<Renderer>().sharedMaterials;
            // Each submesh merges under the material in its own slot, a key already in meshDict.
            // An empty slot, or a submesh past the last slot, draws nothing and is left out.
            for (int s = 0; s < mf.sharedMesh.subMeshCount && s < mats.Length; s++)
            {
                if (mats[s] == null) continue;
                CombineInstance ci = new CombineInstance();
                ci.mesh = mf.sharedMesh;
                ci.subMeshIndex = s;
                ci.transform = mf.transform.localToWorldMatrix;
                meshDict[mats[s]].Add(ci);
            }
            // The source renderers are hidden because the originals stay alive until
            // UpdateTriangle destroys them later in the same frame.
            mf.GetComponent<Renderer>().enabled = false;
        }
        //create Gameobjects for each material with appropriate amount of combined meshes
        foreach(Material mat in meshDict.Keys)
        {
            GameObject newGo = new GameObject("Combined mesh");
            newGo.transform.parent = tileManager.transform;
            newGo.transform.localPosition = Vector3.zero;
            newGo.transform.localRotation = Quaternion.identity;
            newGo.transform.localScale = Vector3.one;
            MeshFilter mf = newGo.AddComponent<MeshFilter>();
            // The second argument merges all instances into one submesh. The third applies each
            // localToWorldMatrix, so vertices end up in world space under an identity-placed
            // parent.
            mf.mesh.CombineMeshes(meshDict[mat].ToArray(), true, true);
            MeshRenderer mr = newGo.AddComponent<MeshRenderer>();
            mr.material = mat;
            mergedMeshes.Add(newGo);
        }
        return mergedMeshes;
    }

    void DeformMeshes(GameVert[] gameVerts)
    {
        Mesh tileMesh = tileManager.mesh;
        //get the current height of each vert
        float[] yPositions = new float[3];
        for(int i = 0; i < 3; i ++)
        {
            yPositions[i] = gameVerts[i].height * .25f;
        }
        //also collect the default uv, normal and height matrix from the tilemesh
        Vector2[] uvs = new Vector2[3];
        Vector3[] normals = new Vector3[3];
        Matrix4x4[] matrices = new Matrix4x4[3];
        for(int i = 0; i < 3; i++)
        {
            uvs[i] = tileMesh.uv[verts[i]];
            normals[i] = tileMesh.normals[verts[i]];
            //also create the normal matrix because cpu is faster them the gpu here (fewer verts to process...)
            Vector3 x = Vector3.Normalize(tileMesh.vertices[verts[0]] - tileMesh.vertices[verts[2]]);
            Vector3 y = normals[i];
            Vector3 z = Vector3.Cross(x, y);
            matrices[i] = Matrix4x4.identity;
            matrices[i].SetColumn(0, new Vector4(x.x, x.y, x.z, 0));
            matrices[i].SetColumn(1, new Vector4(y.x, y.y, y.z, 0));
            matrices[i].SetColumn(2, new Vector4(z.x, z.y, z.z, 0));
        }
        foreach(GameObject go in mergedMeshes)
        {
            //get the mesh and the vertices
            Mesh mesh = go.GetComponent<MeshFilter>().mesh;
            // Only the Custom/Land shader receives the blended tile uvs in uv2; other materials
            // keep uv2 untouched.
            bool gpuAmbiguityMap = go.GetComponent<MeshRenderer>().sharedMaterial.shader.name == "Custom/Land";
            Vector3[] vertices = mesh.vertices;
            Vector3[] newNormals = mesh.normals;
            //adapt the vertices
            Vector3[] newVertices = new Vector3[mesh.vertexCount];
            Vector3[] rotatedNormals = new Vector3[mesh.vertexCount];
            Vector2[] uv2 = new Vector2[mesh.vertexCount];
            Vector2[] uv3 = new Vector2[mesh.vertexCount];
            for (int i = 0; i < mesh.vertexCount; i++)
            {
                Vector3 vert = vertices[i];
                Vector3 normal = newNormals[i];
                newVertices[i] = Vector3.zero;
                rotatedNormals[i] = Vector3.zero;
                if (gpuAmbiguityMap) uv2[i] = Vector2.zero;
                float[] influences = TriangleInfluences(vert);
                // uv3 keeps the undeformed normal.y and vertex height for the shader.
                uv3[i] = new Vector2(normal.y, vert.y); //careful, normal.y nulls mesh color water effect on normal up or down
                for (int j = 0; j < 3; j++)
                {
                    // Each vertex is placed at the influence-weighted blend of the corner
                    // positions. It is lifted along each corner's tile normal by its own y, so
                    // modules bend over uneven terrain.
                    newVertices[i] += influences[j] * (gameVerts[j].transform.localPosition + normals[j]*vert.y);
                    // Each corner matrix maps module space, where y is up, onto that corner's
                    // tangent frame. Its x axis comes from the edge from vert 2 to vert 0.
                    rotatedNormals[i] += influences[j] * matrices[j].MultiplyVector(normal);
                    if (gpuAmbiguityMap) uv2[i] += influences[j] * uvs[j];
                }
            }
            //apply vertices
            mesh.vertices = newVertices;
            mesh.normals = rotatedNormals;
            if (gpuAmbiguityMap) mesh.uv2 = uv2;
            mesh.uv3 = uv3;
            // Bounds must be recomputed after the vertices move, or culling uses the flat module
            // bounds.
            mesh.RecalculateBounds();
        }
    }

    static float Overlay(float a, float b)
    {
        if (a < .5f)
        {
            // Overlay with a below 0.5 multiplies; above it, it screens.
            return 2 * a * b;
        }
        else
        {
            return 1 - 2 * (1 - a) * (1 - b);
        }
    }

    public static float CalculateAo(float vHeight, float yNorm, GameVert vert)
    {
        //now we got the current vert's height, shift it properly
        float heightDiff = vHeight - (vert.height * .25f + vert.brush.heightOffset);
        // Atan squeezes any height difference into (0, 1). A difference of 0 gives 0.5, and 0.25
        // above gives about 0.85.
        float heightDiffNorm = Mathf.Atan(heightDiff * 8) / Mathf.PI + .5f;
        //and finally figure out spot ao of this vert's position (overlay blend shit ...)
        float vertParamAo = vert.ao;
        // This averages an overlay blend and a multiply of the height term with the vert's ao. The
        // square root then brightens the result, so 0.25 becomes 0.5.
        float blendedHeightShiftUnsquared = Overlay(heightDiffNorm, vertParamAo) * .5f + heightDiffNorm * vertParamAo * .5f;
        float heightShiftSquared = Mathf.Sqrt(blendedHeightShiftUnsquared);
        return heightShiftSquared;
    }

    public void ClearTriangle()
    {
        //remove the old meshes
        foreach(GameObject go in mergedMeshes)
        {
            // Reading .mesh gave each object its own mesh instance. It has to be destroyed
            // explicitly, or it leaks when the GameObject goes.
            GameObject.Destroy(go.GetComponent<MeshFilter>().mesh);
            GameObject.Destroy(go);
        }
        //and clear cache
        mergedMeshes.Clear();
    }

    /// <summary>
    /// Yo, create a mesh!
    /// </summary>
    public void UpdateTriangle()
    {
        //clear old meshes
        ClearTriangle();
        //reset bridge - triggers
        bridgeTriggers.Clear();
        // The old partners are copied before clearing, so they are still queued for a refresh if
        // this update drops the bridge.
        List<GameTriangle> tempBridgeTrigs = bridgeTriangles.ToList();
        bridgeTriangles.Clear();
        //use the vertices' brushes to create a collection of modules
        List<ModuleDealer> moduleDealers = new List<ModuleDealer>();
        GameVert[] gameVerts = GetGameVerts();
        Brush[] brushes = new Brush[3];
        for(int i = 0; i < 3; i++)
        {
            brushes[i] = gameVerts[i].brush;
            foreach (HeightMaterial material in gameVerts[i].brush.heightMaterials)
            {
                if (!moduleDealers.Contains(material.moduleDealer) && material.enabled)
                { //hell yeah, only enabled materials allowed, opting out of expensive value checking like this
                    moduleDealers.Add(material.moduleDealer);
                }
            }
        }
        
        //compose materials of each vertex into one gameObject
        List<GameObject> composedModules = new List<GameObject>();
        // Each dealer is composed independently, so several dealers can stack pieces in the same
        // cell.
        foreach (ModuleDealer moduleDealer in moduleDealers)
        {
            composedModules.AddRange(ComposeHeightMaterial(moduleDealer, brushes, gameVerts));
        }
        //combine those modules into submeshes for each used material, creates gameObjects
        mergedMeshes = MergeModules(composedModules);
        //destroy the composed original modules
        foreach (GameObject go in composedModules)
        {
            GameObject.Destroy(go);
        }
        //give the notion of land (height) to each submesh using vox, also adapts to terrain
        DeformMeshes(gameVerts);
        //tell the manager to update all bridge - triangles of the one selected plus the old bridges from this one if not late update included
        TerrainGenerator tg = tileManager.GetComponent<TerrainGenerator>();
        // During the late pass, queuing is skipped so bridged triangles don't keep re-queueing
        // each other.
        if (!tg.late)
        {
            tg.trianglesToLateUpdate.AddRange(bridgeTriangles);
            tg.trianglesToLateUpdate.AddRange(tempBridgeTrigs);
        }
    }

	void Start () {
        //AWAKE INSTEAD!
	}

    void Update () {
    }
}
