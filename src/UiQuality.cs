/*
 * Each click flips the quality flag and reapplies the settings. These include the button's sprite
 * and a click sound pitched 1.2 or 0.8, the listed renderers, light shadows and the main camera's
 * effects. On the planet they cover the atmosphere renderer and the quality flags. On high quality
 * the clouds are recreated; on low they are destroyed and both flows switch to low-quality meshes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

public class UiQuality : MonoBehaviour, IPointerClickHandler
{
	public GameObject planet;
	public Renderer[] renderers;
	public Light[] lights;
	public Sprite on;
	public Sprite off;
	public bool hq = true;

	public void SetPlanetQuality()
	{
		Renderer renderer = planet.GetComponentInChildren<Atmosphere>().GetComponent<MeshRenderer>();
		
		renderer.enabled = hq;
		
		planet.GetComponent<TileManager>().hq = hq;
		
		Planet P = planet.GetComponent<Planet>();
		
		P.hq = hq;
		
		if (hq) P.CreateClouds();
		
		else
		{
			Cloud[] clouds = planet.GetComponentsInChildren<Cloud>();
			
			foreach (Cloud c in clouds) Destroy(c.gameObject);
			
			P.cloudFlow.LowQualityMesh();
			
			P.waterFlow.LowQualityMesh();
		}
	}

	public void SetQuality()
	{
		if (!hq) GetComponent<AudioSource>().pitch = 0.8f;
		
		else GetComponent<AudioSource>().pitch = 1.2f;
		
		GetComponent<AudioSource>().PlayOneShot(GetComponent<AudioSource>().clip);
		
		if (!hq) GetComponent<Image>().sprite = off;
		
		else GetComponent<Image>().sprite = on;
		
		{
			foreach (Renderer renderer in renderers) renderer.enabled = hq;
			
			foreach (Light light in lights) light.shadows = hq ? LightShadows.Soft : LightShadows.None;
			
			Camera.main.GetComponent<Antialiasing>().enabled = hq;
			
			Camera.main.GetComponent<VignetteAndChromaticAberration>().enabled = hq;
		}
		
		SetPlanetQuality();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		hq = !hq;

		SetQuality();
	}
}
