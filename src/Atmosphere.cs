/*
 * Builds a 64×32 lookup texture for atmosphere shading from the planet radius, sizes this object's
 * scale to the atmosphere shell, and publishes the radius and texture as shader globals. The red
 * and green channels hold colour accumulated across each row, and blue holds a height-based
 * density.
 */
using UnityEngine;

public class Atmosphere : MonoBehaviour {
	[HideInInspector]
	Planet planet;

	[HideInInspector]
	public Texture2D texture;

	void CreateTexture () {
		texture = new Texture2D(64,32);

		texture.filterMode = FilterMode.Bilinear;
		texture.wrapMode = TextureWrapMode.Clamp;

		for (int y=0; y<texture.height; y++) {
			
			Vector3 scattered = Vector3.zero;
			for (int x=0; x<texture.width; x++) {
				Vector2 uv = new Vector2 ((float)x / texture.width, (float)y / texture.height);

				Vector2 pos = uv;
				// U is remapped from 0..1 to -1..1, while v stays 0..1.
				pos.x = pos.x*2.0f-1.0f;

				float scaleRatio = transform.localScale.x;
				float posLength = pos.magnitude;


				// This is 1 while posLength·scale is at most 1 and falls to 0 at posLength 1; with
				// scale 1.3 and posLength 0.9, (1.17−1)/0.3 ≈ 0.57, giving about 0.43.
				float noScatter = (1.0f - Mathf.Clamp01( (posLength*scaleRatio - 1.0f )/(scaleRatio-1.0f) ) );
				Vector3 pigment;
				pigment.x = Mathf.Pow(noScatter,4.0f)*0.3f;
				pigment.y = Mathf.Pow(noScatter,3.0f)*0.8f;
				pigment.z = 0.0f;
				// Scattered carries along the row, since it is reset only per row, so each texel
				// blends the previous colour toward white by pigment: s = s·(1−p)+p.
				scattered = Vector3.Scale(scattered, (Vector3.one - pigment) );
				scattered = scattered + Vector3.Scale (Vector3.one , pigment);

				// Density is 1 at v = 0 and reaches 0 once v·scale is 1.
				float density = 1.0f-Mathf.Clamp01(pos.y*scaleRatio);
				Color col = new Color(scattered.x,scattered.y,density,1.0f);
				texture.SetPixel(x,y,col);
			}
		}
		texture.Apply();
	}

	// Use this for initialization
	void Start () {
		planet = GetComponentInParent<Planet>();
		// This works out to 1.1·r + 1; for r = 10 the height is 12 and the scale is 12/10 + 0.1 =
		// 1.3.
		float atmosphereHeight = (1.0f+1.0f/planet.radius+0.1f)*planet.radius;
		transform.localScale =Vector3.one*(atmosphereHeight/planet.radius+0.1f);
		CreateTexture ();

		Shader.SetGlobalFloat ("_AtmRadius",atmosphereHeight);
		Shader.SetGlobalTexture("_AtmDensity",texture);
	}
	
	// Update is called once per frame
	void Update () {
	

	}

	void OnGUI() {
	}
}
