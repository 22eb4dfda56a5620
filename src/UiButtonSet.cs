/*
 * Stacks the child buttons vertically and centers the stack on this object, then handles clicks by
 * selecting one button, playing a pitched clip and moving the marker onto it. Start must run
 * before Click, since it adds the AudioSource and collects the buttons that Click iterates. Update
 * then eases the marker toward its new parent's origin.
 */
using UnityEngine;

public class UiButtonSet : MonoBehaviour
{
	public GameObject marker;
	public AudioClip clip;
	public float spacing = 0;

	[HideInInspector] public UiButton[] uiButtons;

	/// <summary>
	/// Each button is placed at its center, so it is offset by half its height before and after.
	/// Example: heights 20 and 30 with spacing 10 give centers 10 and 45, a total of 60, and after
	/// centering the positions are -20 and 15.
	/// </summary>
	void ArrangeBrushes()
	{
		Vector3 position = Vector3.zero;
		
		foreach (UiButton b in uiButtons)
		{
			float height = b.GetComponent<RectTransform>().rect.height;
			position += height * 0.5f * Vector3.up;
			
			b.GetComponent<RectTransform>().anchoredPosition3D = position;
			
			position += height * 0.5f * Vector3.up;
			
			position += spacing * Vector3.up;
		}
		
		// The loop adds spacing after the last button too, so it is removed here.
		position -= spacing * Vector3.up;
		
		foreach (UiButton b in uiButtons)
		{
			b.GetComponent<RectTransform>().anchoredPosition3D -= position * 0.5f;
		}
		
		GetComponent<RectTransform>().sizeDelta = new Vector2(0, position.y);
	}

	public void Click(UiButton inUiButton, bool audio = true)
	{
		AudioSource source = gameObject.GetComponent<AudioSource>();
		
		// The counter is incremented before use, so with 4 buttons it takes the values -1 to 2 and
		// the pitch ranges from 1.25 to 0.5.
		int i = -uiButtons.Length / 2;
		
		foreach (UiButton b in uiButtons)
		{
			i++;
			
			b.Select(b == inUiButton);
			
			if (b.on) if (audio) source.pitch = 1 - (float)i / uiButtons.Length;
		}

		if (audio) source.PlayOneShot(clip);

		marker.transform.SetParent(inUiButton.transform);
	}

	void Start()
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		
		source.playOnAwake = false;
		
		uiButtons = GetComponentsInChildren<UiButton>();
		
		print (uiButtons.Length);
		
		ArrangeBrushes();
	}

	void Update()
	{
		if (Time.deltaTime < 0.5f)
		{
			RectTransform rect = marker.GetComponent<RectTransform>();

			// This halves the marker's offset every 0.02 seconds. It is skipped on frames that
			// take 0.5 seconds or more.
			rect.anchoredPosition3D = Vector3.Lerp(Vector3.zero, rect.anchoredPosition3D, 
			Mathf.Pow(0.5f, Time.deltaTime / 0.02f));
		}
	}
}
