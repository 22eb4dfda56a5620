/*
 * Mirrors per-vertex fluid state onto this object's mesh so a shader can draw it. Start runs
 * InitializeMesh only when a MeshFilter is present. InitializeMesh matches each mesh vertex to its
 * GameVert, found by vertex position, and to that vertex's FluidVert for this system. It also
 * caches an inverted tangent-frame matrix for each vertex. UpdateFlow and LowQualityMesh then
 * rewrite the vertex colors and the uv2/uv3 channels from these cached arrays, so they depend on
 * InitializeMesh having run first.
 */
using UnityEngine;

public class FluidSystem : MonoBehaviour {
    public int minHeight;
    /// <summary>
    /// DebugDraw skips vertices whose height is above this value.
    /// </summary>
    public int maxHeight;

    public bool debugDraw;
    public bool updateMesh;

    Mesh mesh;
    /// <summary>
    /// Per-vertex inverse of the tangent/normal/binormal basis, which maps an object-space flow
    /// vector into that vertex's tangent frame.
    /// </summary>
    Matrix4x4[] tangentSpace;
    Vector2[] uv2, uv3;
    Color[] colors;
    GameVert[] GameVerts;
    GameVert.FluidVert[] FluidVerts;
    Vector3[] flows;

    public float density = 1f;

    public float restSpeed = 0.1f;

    void DebugDraw() {
        var tm = GetComponentInParent<TileManager>();

        foreach(var gVert in tm.gameVerts) {
            if(gVert.height > maxHeight )
                continue;

            var fVert = gVert.fluidVerts[this];
            // The ray starts above the vertex by a quarter of its height plus 0.1; for example,
            // height 2 puts the start 0.6 units up.
            Vector3 start = gVert.transform.localToWorldMatrix.MultiplyPoint(Vector3.up * (gVert.height / 4f + 0.1f));
            Vector3 flow = transform.parent.localToWorldMatrix.MultiplyVector(fVert.flow);
            Vector3 amount = gVert.transform.up * fVert.amount * 0.2f;

            Debug.DrawRay(start, flow, Color.white);
            Debug.DrawRay(start, amount, Color.green);
        }
    }


    void InitializeMesh() {
        var tm = GetComponentInParent<TileManager>();

        // Every array is index-aligned with the mesh vertices, so index i always refers to the
        // same vertex in every array.
        uv2 = new Vector2[mesh.vertexCount];
        uv3 = new Vector2[mesh.vertexCount];
        flows = new Vector3[mesh.vertexCount];
        colors = new Color[mesh.vertexCount];
        tangentSpace = new Matrix4x4[mesh.vertexCount];
        GameVerts = new GameVert[mesh.vertexCount];
        FluidVerts = new GameVert.FluidVert[mesh.vertexCount];

        for(int i = 0; i < mesh.vertexCount; i++) {
            var tangent = (Vector3) mesh.tangents[i];
            var normal = mesh.normals[i];
            var binormal = Vector3.Cross(tangent, normal);

            // The lookup uses the exact vertex position as the key, so a mesh vertex with no
            // matching GameVert throws KeyNotFoundException.
            GameVerts[i] = tm.gameVertsDict[mesh.vertices[i]];
            FluidVerts[i] = GameVerts[i].fluidVerts[this];

            tangentSpace[i] = Matrix4x4.identity;
            tangentSpace[i].SetColumn(0, new Vector4(tangent.x, tangent.y, tangent.z, 0));
            tangentSpace[i].SetColumn(1, new Vector4(normal.x, normal.y, normal.z, 0));
            tangentSpace[i].SetColumn(2, new Vector4(binormal.x, binormal.y, binormal.z, 0));
            // The columns hold tangent, normal and binormal, so the inverse turns a vector into
            // components along those three axes.
            tangentSpace[i] = tangentSpace[i].inverse;

            GameVerts[i] = tm.gameVertsDict[mesh.vertices[i]];
            FluidVerts[i] = GameVerts[i].fluidVerts[this];

            Vector3 localFlow = FluidVerts[i].flow;
            localFlow = tangentSpace[i].MultiplyVector(-localFlow);

            uv2[i] = new Vector2(0, GameVerts[i].height / 3f);
            uv3[i] = new Vector2(GameVerts[i].ao, GameVerts[i].seed);

            colors[i] = Color.black;
            // Lerping halfway toward one maps each component from -1..1 into 0..1, so -1 becomes
            // 0, 0 becomes 0.5 and 1 becomes 1; the result can then be stored as a color.
            localFlow = Vector3.Lerp(localFlow, Vector3.one, 0.5f);
            colors[i] = new Color(localFlow.x, localFlow.y, localFlow.z, FluidVerts[i].amount);
        }

        mesh.uv2 = uv2;
        mesh.uv3 = uv3;
    }

    /// <summary>
    /// Uses the same transform as InitializeMesh on the current FluidVert values, and writes the
    /// mouse-over flag into uv2.x.
    /// </summary>
    public void UpdateFlow() {
        for(int i = 0; i < mesh.vertexCount; i++) {
            flows[i] = FluidVerts[i].flow;
            flows[i] = tangentSpace[i].MultiplyVector(-flows[i]);
            flows[i] = Vector3.Lerp(flows[i], Vector3.one, 0.5f);
            colors[i].r = flows[i].x;
            colors[i].g = flows[i].y;
            colors[i].b = flows[i].z;
            colors[i].a = FluidVerts[i].amount;
            uv2[i].x = GameVerts[i].mouseOver ? 1 : 0;
            uv2[i].y = GameVerts[i].height / 3f;
            uv3[i].x = GameVerts[i].ao;
        }

        mesh.uv2 = uv2;
        mesh.uv3 = uv3;
        mesh.colors = colors;
    }

    /// <summary>
    /// Replaces the live flow with a fixed (0.2, 0.2, 0.2) object-space vector and full alpha on
    /// every vertex, and zeroes the mouse-over, height and ao channels.
    /// </summary>
    public void LowQualityMesh() {
        for(int i = 0; i < mesh.vertexCount; i++) {
            Vector3 localFlow = Vector3.one * 0.2f;
            localFlow = tangentSpace[i].MultiplyVector(localFlow);
            localFlow = Vector3.Lerp(localFlow, Vector3.one, 0.5f);
            colors[i] = new Color(localFlow.x, localFlow.y, localFlow.z, 1.0f);

            uv2[i].x = 0.0f;
            uv2[i].y = 0.0f;
            uv3[i].x = 0.0f;
        }

        mesh.uv2 = uv2;
        mesh.uv3 = uv3;
        mesh.colors = colors;
    }

    void Start() {
        // When there is no MeshFilter, mesh stays null and the per-vertex arrays are never
        // allocated.
        if(null != GetComponent<MeshFilter>()) {
            mesh = GetComponent<MeshFilter>().mesh;
            InitializeMesh();

            print("mesh");
        }
        else {
            mesh = null;
        }
    }

    void Update() {
    }
}
