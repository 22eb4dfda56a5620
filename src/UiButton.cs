using UnityEngine;

/// <summary>
/// A button of a UiButtonSet; on marks the one that is selected.
/// </summary>
public class UiButton : MonoBehaviour {
	public bool on;

	public void Select(bool select){
		on = select;
	}
}
