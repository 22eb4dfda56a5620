/*
 * Forwards pointer drag events on this object to the EventCamera on the main camera, which decides
 * between panning, rotating and zooming. End-of-drag events are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraHandle : MonoBehaviour ,  IInitializePotentialDragHandler , IBeginDragHandler ,  IDragHandler , IEndDragHandler{
	EventCamera eventCamera;

	public void OnInitializePotentialDrag (PointerEventData eventData){
		eventCamera.OnBeginPotentialCameraDrag(eventData);
	}
	public void OnBeginDrag(PointerEventData eventData){
		eventCamera.OnBeginDrag(eventData);
	}	
	public void OnDrag (PointerEventData eventData){
		eventCamera.OnCameraDrag(eventData);
	}
	public void OnEndDrag(PointerEventData eventData){
	}

	void Start () {
		// This is looked up in Start, so drag events that arrive before Start would find no
		// target.
		eventCamera = Camera.main.gameObject.GetComponent<EventCamera>();
	}
}
