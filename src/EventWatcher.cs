using UnityEngine;

/// <summary>
/// Needs an EventSystem on the same GameObject, found in Start.
/// </summary>
public class EventWatcher : MonoBehaviour {

	UnityEngine.EventSystems.EventSystem eventSystem;
	public GameObject selectedGameObject;

	// Use this for initialization
	void Start () {
		eventSystem = gameObject.GetComponent<UnityEngine.EventSystems.EventSystem>();
	}
	
	// Update is called once per frame
	void Update () {
		// Refreshed every frame; null while nothing is selected.
		selectedGameObject = eventSystem.currentSelectedGameObject;
	}
}
