/*
 * Converts the mesh's triangles into canvas vertices, coloring the three corners of each triangle
 * red, green and blue, and gives them to the CanvasRenderer with the material.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UiPlanet : MonoBehaviour
{
	public Material pMat;

	public Mesh mesh;

	void Start()
	{
		Color[] colors = { Color.red, Color.green, Color.blue };
		
		List<UIVertex> vertices = new List<UIVertex>();
		
		for (int i = 0; i < mesh.triangles.Length; i += 3)
		{
			bool include = true;
			
			UIVertex[] v = new UIVertex[3];
			
			for (int j = 0; j < 3; j++)
			{
				int index = mesh.triangles[i + j];
				
				v[j] = new UIVertex();
				v[j].position = mesh.vertices[index];
				v[j].normal = mesh.normals[index];
				v[j].color = colors[j];
			}
			
			if (include)
			{
				// The first corner is repeated so that each triangle becomes a four-vertex group,
				// matching the quad layout that the CanvasRenderer expects.
				vertices.Add(v[0]);
				
				vertices.AddRange(v);
			}
		}
		
		CanvasRenderer r = GetComponent<CanvasRenderer>();
		
		r.Clear();
		
		r.SetMaterial(pMat, null);
		
		r.SetVertices(vertices);
	}

	void Update()
	{

	}
}
