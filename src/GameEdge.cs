/*
 * Links two GameVerts and moves fluid along the link for each FluidSystem. UpdateFlow eases each
 * FluidEdge's flow toward a target built from the amount difference, the density-weighted height
 * difference, and the rest flow. ExecuteFlow clamps that flow to the fluid that is available. It
 * then adds the flow along direction to both vertices' flow vectors and moves the amount from
 * vertex 0 to vertex 1 over deltaTime. restFlow stays 0 until CalculateRestFlow runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameEdge {
    public struct Relation {
        public GameEdge edge;
        public bool forward;
    }

    public class FluidEdge {
        /// <summary>
        /// Index 0 and 1 match gameVerts 0 and 1; positive flow carries fluid from 0 to 1.
        /// </summary>
        public GameVert.FluidVert[]  fluidVerts;
        public FluidSystem           fSystem;
        public float                 flow;
    }

    public Dictionary<FluidSystem, FluidEdge> fluidEdges = new Dictionary<FluidSystem, FluidEdge>();
    public TileManager tileManager;
    public float        restFlow;
    public Vector3      direction;
    public GameVert[]   gameVerts;
    float diff;

	void Start () {}

    void DebugDrawEdge() {
        var transform0 = gameVerts[0].transform;
        var transform1 = gameVerts[1].transform;
        Vector3 start = transform0.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * 0.1f);
        Vector3 end = transform1.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * 0.1f);

        Debug.DrawLine(start, end, new Color(1f, 1f, 1f, 0.2f));
    }

    void DebugDrawFlow() {
        foreach(var fEdge in fluidEdges.Values) {
            var transform0 = gameVerts[0].transform;
            var transform1 = gameVerts[1].transform;
            Vector3 start = transform0.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * 0.2f);
            Vector3 end = transform1.localToWorldMatrix.MultiplyPoint3x4(Vector3.up * 0.2f);

            Vector3 direction = end - start;
            Vector3 middle = (start + end) / 2f;
            // The arrow starts at the edge midpoint and its length is flow times the edge length.
            Vector3 arrow = middle + direction * fEdge.flow;

            Debug.DrawLine(middle, arrow, Color.red);
        }
    }

    public void UpdateFlow() {
        foreach(var fEdge in fluidEdges.Values) {
            diff = fEdge.fluidVerts[0].amount - fEdge.fluidVerts[1].amount;
            diff += (gameVerts[0].height - gameVerts[1].height) * fEdge.fSystem.density;
            // Example: amounts 2 and 1, heights 1 and 0, density 1 and restFlow 0 give a target of
            // 2; a flow starting at 0 becomes 0.2 after one call.
            fEdge.flow = Mathf.Lerp(fEdge.flow, diff + restFlow * fEdge.fSystem.restSpeed, 0.1f);
        }
    }

    public void ExecuteFlow() {
        foreach(var fEdge in fluidEdges.Values) {
            // Positive flow is capped at vertex 0's amount and negative flow at vertex 1's, so one
            // step moves at most amount times deltaTime.
            fEdge.flow = Mathf.Clamp(fEdge.flow, -fEdge.fluidVerts[1].amount, fEdge.fluidVerts[0].amount);
            foreach(var fluidVert in fEdge.fluidVerts)
                fluidVert.flow += fEdge.flow * direction;

            fEdge.fluidVerts[0].amount -= fEdge.flow * Time.deltaTime;
            fEdge.fluidVerts[1].amount += fEdge.flow * Time.deltaTime;
        }
    }

    public void CalculateRestFlow() {
        // top is perpendicular to both the vertex's radial direction and local up; restFlow is how
        // far this edge points along it.
        Vector3 north  = Vector3.Normalize(gameVerts[0].transform.localPosition);
        Vector3 top    = Vector3.Cross(north, Vector3.up);
        restFlow = Vector3.Dot(top, direction);
    }

    public void Update () {}
}
