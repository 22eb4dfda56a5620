/*
 * Holds one paint brush's materials, audio, colours and links to alternative brushes. Start and
 * JumpStart collect the TileMaterial, HeightMaterial and VertMaterial components on the same
 * object and add an AudioSource, and Start does the same for each linked brush. GetLinkedBrush
 * picks this brush or a linked one at random, weighted by climate at a vertex. A pointer click
 * selects the brush through BrushSet and toggles its UI button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

public class Brush : MonoBehaviour, IPointerClickHandler {
	
	public TileMaterial[] tileMaterials;
	public HeightMaterial[] heightMaterials;
	public VertMaterial[] vertMaterials;
	
	public bool hasHeight;
	
	public string key;

	public float heightOffset;

	public int randomLength = 4;
	public int randomSize = 2;
	public float probablility = 0.5f;
	public Texture texture;

	public BrushSet brushSet;

	public Color color = Color.black;

	public Color debrisColor = Color.gray;
	public Color dustColor = Color.gray;

	public List<Brush> linkedBrushes;
	public AnimationCurve climateProbability = new AnimationCurve (new Keyframe (0, 1), new Keyframe (1, 0));

	public AudioClip inAudio;
	public AudioClip outAudio;
	public AudioClip upAudio;
	public AudioClip downAudio;

	[HideInInspector]
	public AudioSource audioSource;
	
	[HideInInspector]
	public bool selected = false;

	public List<ModuleDealer> nullifyModuleDealers = new List<ModuleDealer>();

	/// <summary>
	/// Each candidate is weighted by climateProbability at the vertex polarity times its
	/// probablility; weights 0.2, 0.3 and 0.5 give running totals 0.2, 0.5 and 1.0, so a draw of
	/// 0.6 picks the third.
	/// </summary>
	public Brush GetLinkedBrush(GameVert vert){
		if (linkedBrushes.Count == 0) {
			return this;
		}

		// A copy is used so that adding this brush leaves linkedBrushes unchanged.
		List<Brush> brushes = linkedBrushes.ToList ();
		brushes.Add (this);

		float[] cumulative = new float[brushes.Count];
		for (int i=0; i<brushes.Count; i++) {
			cumulative[i] = brushes[i].climateProbability.Evaluate(vert.polarity) * brushes[i].probablility;
			if (i!=0) cumulative[i] += cumulative[i-1];
		}
		
		float rand = Random.value*cumulative[cumulative.Length-1];
		for (int i=0; i<brushes.Count; i++) {
			if (rand < cumulative[i]) {
				return brushes[i];
			}
		}

		// This is reached when all weights are zero, or when the draw lands exactly on the total.
		return this;
	}

	
	/// <summary>
	/// Only tile and height materials are searched; vert materials are not checked.
	/// </summary>
	public bool hasModule(ModuleDealer moduleDealer){
		foreach (TileMaterial tileMaterial in tileMaterials) {
			if (tileMaterial.moduleDealer == moduleDealer) return true;
		}
		foreach (HeightMaterial heightMaterial in heightMaterials) {
			if (heightMaterial.moduleDealer == moduleDealer) return true;
		}
		return false;
	}
	
	public HeightMaterial HeightMaterialFromModuleDealer(ModuleDealer moduleDealer){
		foreach (HeightMaterial heightMaterial in heightMaterials) {
			if (heightMaterial.moduleDealer == moduleDealer) return heightMaterial;
		}
		return null;
	}

	void PopulateMaterialList(){
		tileMaterials = gameObject.GetComponents<TileMaterial> ();
		heightMaterials = gameObject.GetComponents<HeightMaterial> ();
		vertMaterials = gameObject.GetComponents<VertMaterial> ();
	}

	void SetupAudio(){
		audioSource = gameObject.AddComponent<AudioSource> ();
		audioSource.playOnAwake = false;
	}

	/// <summary>
	/// Nothing here guards against a repeat call, so each call adds another AudioSource.
	/// </summary>
	public void JumpStart(){
		SetupAudio ();
		
		PopulateMaterialList ();
		
		brushSet = FindObjectOfType<BrushSet> ();
	}

	// Use this for initialization
	void Start () {
		JumpStart ();

		// Linked brushes are set up from here as well, so one that also runs its own Start gets
		// JumpStart twice.
		foreach (Brush brush in linkedBrushes) {
			brush.JumpStart ();
		}
	}

	public void Clicked(){
		FindObjectOfType<BrushSet>().SelectBrush(this);
		GetComponentInParent<UiButtonSet>().Click(GetComponentInChildren<UiButton>(),true);
	}

	public void OnPointerClick(PointerEventData eventData){
		Clicked();
	}

	// Update is called once per frame
	void Update () {
	
	}
}
