using UnityEngine;
using UnityEngine.EventSystems;

public class BrushSize : MonoBehaviour, IPointerClickHandler  {
	public int size = 1;
	BrushSet brushSet;
	public void OnPointerClick(PointerEventData eventData){
		// Sets the shared size first, then lights this button within its button set.
		brushSet.brushSize = size;
		GetComponentInParent<UiButtonSet>().Click(GetComponent<UiButton>(), true);
	}
	// Use this for initialization
	void Start () {
		brushSet = FindObjectOfType<BrushSet>();		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
