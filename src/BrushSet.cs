/*
 * Tracks which brush is selected among allBrushes and keeps each brush's selected flag and UI
 * button state in step with it. It also holds the current brush size and a maximum height.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BrushSet : MonoBehaviour {
	public Brush[] polarBrushes;
	public Brush defaultBrush;
	public Brush selectedBrush;
	public Brush[] allBrushes;

	public int MaxHeight = 4;

	[HideInInspector]
	public int brushSize = 1;
	// Use this for initialization
	void Start () {
		SelectBrush (selectedBrush);
	}

	public void SelectBrush(Brush brush){
		selectedBrush = brush;
		foreach (Brush allbrush in allBrushes) {
			// The comparison runs over all brushes, so exactly the chosen one is switched on; a
			// null or unlisted brush turns every one off.
			allbrush.selected = allbrush==brush;
			allbrush.GetComponentInChildren<UiButton>().on = allbrush==brush;
		}
	}

	// Update is called once per frame
	void Update () {

	}
}
