/*
 * Orbits, pans and zooms the camera around a planet from pointer drags and the scroll wheel. The
 * camera hangs under a parent that sets pitch and yaw, under a grandparent grab pivot that
 * SetPlanet moves to the planet centre. Pans are measured against a temporary sphere collider and
 * stored as an axis and angle, which Update applies with decay. UpdateZoom smooths the zoom level
 * each frame and derives the camera distance and pivot height from it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EventCamera : MonoBehaviour {

		Vector3		pressPos;
		Vector2		pressPos2d;
private Quaternion	startQuaternion;
private 			Plane groundPlane = new Plane() {normal = Vector3.up , distance = 0f};
public float zoomLevelTarget = 1;
public float zoomLevel = 0.5f;
private float maxZoomDistance = 10;
private Vector3 grabAxis = Vector3.up;

private DragMode dragMode;//none pan rotate zoom

		FoliageBouncer foliageBouncer;
public float zoomInterpolator;
Vector3 planeCast (Vector2 screenPos, Plane plane){
	Ray ray = Camera.main.ScreenPointToRay(screenPos);
	float distance = 0;
	Vector3 point = Vector3.zero;

			if (groundPlane.Raycast (ray, out distance)) {
		   	   point = ray.GetPoint (distance);
			}

	return point;
}



public GameObject planet;
/// <summary>
/// Added to the great-grandparent in Start and switched on only while GetPlanetCast runs.
/// </summary>
SphereCollider sphere;
float grabAngle = 0;
Transform grabTransform;

private struct PlanetCast {
	public Vector3 pos;
	public bool hit;
}
PlanetCast GetPlanetCast(Vector2 screenPos, GameObject planet){
		sphere.enabled = true;

		Ray ray = Camera.main.ScreenPointToRay (screenPos);
		RaycastHit rhit;
		PlanetCast planetCast;
		planetCast.pos = Vector3.zero;

		planetCast.hit = sphere.Raycast (ray, out rhit, 1000000);
		if (planetCast.hit) {
		
				planetCast.pos = ray.GetPoint (rhit.distance);
		}

		sphere.enabled = false;

		return planetCast;
}
void Pan (PointerEventData eventData){
		PlanetCast planetCast = GetPlanetCast (eventData.position, planet);
		PlanetCast grabCast = GetPlanetCast (pressPos2d, planet);

		if (planetCast.hit && grabCast.hit) {

		// Both hits are moved into the pivot's local space, so the rotation axis is computed there
		// and then turned back to world space.
		Vector3 dragPoint = grabTransform.localToWorldMatrix.inverse.MultiplyPoint (planetCast.pos);
		Vector3 grabPoint = grabTransform.localToWorldMatrix.inverse.MultiplyPoint (grabCast.pos);

		Vector3 axis = Vector3.Cross (dragPoint, grabPoint);
		axis = grabTransform.localToWorldMatrix.MultiplyVector (axis);
		grabAngle = Vector3.Angle (dragPoint, grabPoint);
		grabAxis = axis;
	}

	// The press point advances each event, so every drag step stores only the rotation since the
	// last event.
	pressPos2d = eventData.position;

}
void Rotate (PointerEventData eventData){
		Vector3 angles = transform.parent.localRotation.eulerAngles;
		Vector3 newRot = Vector3.zero;
		// Each pixel of pointer motion turns the view 0.3°; pitch is clamped to 5–80°.
		newRot.x = (angles.x - eventData.delta.y * 0.3f);
		newRot.y = (angles.y + eventData.delta.x * 0.3f);
		newRot.x = Mathf.Clamp (newRot.x, 5, 80);
		transform.parent.localRotation = Quaternion.Euler( newRot);
}

void UpdateZoom (){
		float planetRadius = planet.GetComponent<SphereCollider>().radius;
		// The closest zoom is √(2/maxZoomDistance), at most 0.8; radius 10 gives a distance of 21,
		// so about 0.31.
		float minZoom = Mathf.Min (0.8f,Mathf.Pow (2.0f / maxZoomDistance ,0.5f));
		zoomLevelTarget = Mathf.Clamp(zoomLevelTarget,minZoom,1);
		// This halves the gap to the target every 0.05 s, whatever the frame rate.
		zoomLevel = Mathf.Lerp (zoomLevelTarget, zoomLevel, Mathf.Pow(0.5f,Time.deltaTime/0.05f));
		zoomLevel = Mathf.Clamp(zoomLevel,minZoom,1);

		float tanFOV = Mathf.Tan (GetComponent<Camera> ().fieldOfView * Mathf.Deg2Rad *0.5f);

		// The distance grows with the square of the zoom; the pivot rises toward the surface as
		// the zoom shrinks and sits at the planet centre at zoom 1.
		transform.localPosition = Vector3.back * zoomLevel * zoomLevel * maxZoomDistance/ tanFOV;
		transform.parent.localPosition = Vector3.up*(planetRadius)*(1-zoomLevel*zoomLevel);
}

void Zoom (PointerEventData eventData){
		
			zoomLevelTarget = zoomLevelTarget + eventData.delta.y * 0.008f;
			// The target is copied straight to zoomLevel, so drag zoom skips smoothing.
			zoomLevel = zoomLevelTarget;
	
	}



private enum DragMode {None, Pan , Rotate, Zoom};
public void OnCameraDrag (PointerEventData eventData){
		if (dragMode==DragMode.Pan) Pan (eventData);
		if (dragMode==DragMode.Rotate) Rotate (eventData);
		if (dragMode==DragMode.Zoom) Zoom (eventData);
	
}

public void OnBeginDrag (PointerEventData eventData){
		bool alt = Input.GetKey("left alt") || Input.GetKey("right alt");
		if (alt){
			// In Unity's pointer IDs, −1 is left, −2 right and −3 middle; alt swaps left to rotate
			// and middle to pan.
			if (eventData.pointerId == -3) dragMode=DragMode.Pan;
			if (eventData.pointerId == -1) dragMode=DragMode.Rotate;
			if (eventData.pointerId == -2) dragMode=DragMode.Zoom;
		} else {
			if (eventData.pointerId == -1) dragMode=DragMode.Pan;
			if (eventData.pointerId == -2) dragMode=DragMode.Zoom;
			if (eventData.pointerId == -3) dragMode=DragMode.Rotate;
		}
}

public void OnBeginPotentialCameraDrag (PointerEventData eventData){
	dragMode=DragMode.None;
	groundPlane.distance = eventData.pointerCurrentRaycast.worldPosition.y;
	grabAngle = 0;
	// The grab sphere sits 0.2 under the clicked surface point, so later pan casts hit just below
	// the terrain.
	sphere.radius = Vector3.Magnitude (planet.transform.position - eventData.pointerCurrentRaycast.worldPosition)-0.2f;
		pressPos2d = eventData.position;
}
void Awake () {
	// The grab pivot is the grandparent, and rotating it around its own position turns the view
	// about the planet.
	grabTransform =  transform.parent.parent;
}

	void UpdateZoomLerp () {
		// The interpolator tends to 1 only while zoomed fully out, and to 0 otherwise.
		float zoomTarget = (zoomLevelTarget >= 1f)?1f:0f;
		zoomInterpolator = Mathf.Lerp(zoomTarget, zoomInterpolator, Mathf.Pow(0.5f,Time.deltaTime/0.05f));
	}

	public void SetPlanet (GameObject aPlanet){
		planet = aPlanet;
		// Needs grabTransform from Awake, so it must run after Awake.
		maxZoomDistance = planet.GetComponent<Planet>().radius*2 + 1;
		foliageBouncer = planet.GetComponentInChildren<FoliageBouncer> ();

		grabTransform.position = planet.transform.position;
	}

	void Start () {
		sphere =  transform.parent.parent.parent.gameObject.AddComponent<SphereCollider>();
		sphere.enabled = false;

	}

	void ScrollZoom() {
		if (Input.GetAxis("Mouse ScrollWheel")!=0) {
			// WebGL scroll is scaled down tenfold; scrolling up lowers the target, which zooms in.
			float scale = Application.platform==RuntimePlatform.WebGLPlayer?0.1f:1;
			zoomLevelTarget = zoomLevelTarget - Input.GetAxis("Mouse ScrollWheel")*scale;
			zoomLevelTarget = Mathf.Clamp01(zoomLevelTarget);
		}
	}
	// Update is called once per frame
	void Update () {


		ScrollZoom ();
		if (dragMode == DragMode.Pan) {
			if (grabAngle > 0.0001f){
				grabTransform.RotateAround(grabTransform.position , grabAxis.normalized, grabAngle);
				foliageBouncer.ApplyAngle(Quaternion.AngleAxis (grabAngle*0.02f,grabAxis.normalized));
				// The decay works in square-root space; an angle of 4 at dt 0.02 becomes (2−0.02)²
				// − 0.01 ≈ 3.91, so the pan coasts and then stops.
				grabAngle = Mathf.Max(Mathf.Pow (Mathf.Sqrt(grabAngle)-Time.deltaTime,2)-Time.deltaTime*0.5f,0);
			}else{
				grabAngle = 0;
			}
		}
		UpdateZoomLerp (); 
		UpdateZoom();

		Shader.SetGlobalVector("_CameraDirection", transform.forward);
	}
}
