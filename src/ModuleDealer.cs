/*
 * Builds a lookup of child template objects keyed by the slot types written into each child's
 * name, then hands out random copies that match a requested type pattern. Awake scans the children
 * twice: first to find the highest type digit and size the table, then to register every child
 * under each rotation, with and without mirroring. GetModule and GetColoredModule turn the
 * requested types into a table index, pick a random entry stored there and instantiate it with
 * that entry's rotation and mirror flag. Awake must run before any lookup, since the table is null
 * until then.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModuleDealer : MonoBehaviour {

	//info for each module, ie: rotation, type, object ref
	public HeightMaterial heightMaterial;

	List<Module.ModuleInfo>[] modules;
	public float edgeFill = 1f;
	public int slots = 3;
	[HideInInspector]
	public int typeCount = 2;

	string IntsToString(int[] myInts){
		string toReturn = string.Empty;
		foreach(int i in myInts){
			toReturn += i;
		}
		return toReturn;
	}

	/// <summary>
	/// Element i moves to slot (i + aRotation) % length; for example [1,0,2] rotated by 1 becomes
	/// [2,1,0].
	/// </summary>
	int[] rotateInts (int[] someInts, int aRotation)
	{
		int[] toReturn = new int[someInts.Length];
		for(int i =0;i<someInts.Length;i++){
			toReturn[(i+aRotation)%someInts.Length] = someInts[i];
		}
		return toReturn;
	}

	int[] mirrorInts (int[] someInts)
	{
		int[] toReturn = new int[someInts.Length];
		for(int i =0;i<someInts.Length;i++){
			toReturn[(someInts.Length-i -1)] = someInts[i];
		}
		return toReturn;
	}
		
	/// <summary>
	/// Reads the first slots entries as digits in base typeCount, with slot i weighted by
	/// typeCount^i; with typeCount 2, [1,0,1] gives 1 + 0 + 4 = 5.
	/// </summary>
	int intsToIndex(int[] someInts){
		int toReturn = 0;
		for(int i =0;i<slots;i++){
			toReturn += someInts[i] * (int)Mathf.Pow(typeCount,i);
		}
		return toReturn;
	}

	/// <summary>
	/// Each child name must hold one type digit per slot, starting at its second character.
	/// typeCount ends as the largest digit plus one, so a largest digit of 2 with 3 slots gives a
	/// table of 27 lists.
	/// </summary>
	void createEmptyModuleArray(){
		typeCount = 0;
		foreach(Transform myModule in transform){
			for(int i =0;i<slots;i++){
				typeCount = Mathf.Max(typeCount, int.Parse(myModule.name.Substring(i+1,1)));
			}
		}
		typeCount++;
		int moduleCount = (int)Mathf.Pow(typeCount, slots);
		modules = new List<Module.ModuleInfo>[moduleCount];
	}

	void ListModules(){
		foreach(Transform myModule in transform){
			int[] intTypes = new int[slots];
			// Height is the single digit three characters from the end of the name.
			int height = int.Parse(myModule.name.Substring(myModule.name.Length-3, 1));

			for(int i =0;i<slots;i++){
				intTypes[i] = int.Parse(myModule.name.Substring(i+1,1));
			}

			for(int i =0;i<slots;i++){
				// Two passes per rotation give 2 * slots entries per child. Symmetric patterns can
				// land several entries on the same index, which makes those variants more likely
				// to be picked.
				for(int j =0;j<2;j++){
					bool Mirror = j == 0;
					int index = intsToIndex(rotateInts( Mirror ? intTypes : mirrorInts(intTypes), i));

					Module.ModuleInfo info = new Module.ModuleInfo ();
					info.height = height;
					info.rotation = i;
					info.mirror = Mirror;
					info.obj = myModule.gameObject;

						// Lists are created only when first used, so an index no child reaches
						// stays null and lookups treat it as having no module.
						if(modules[index] == null){
							modules[index] = new List<Module.ModuleInfo>();
						}
						modules[index].Add(info);
				}
			}
		}
	}

	string DebugTypes(int[] someTypes){
		string toReturn =string.Empty;
		foreach(int i in someTypes){
			toReturn+= i + ",";
		}
		return toReturn;
	}

	public GameObject GetModule (int[] someTypes, Transform aParent, Vector3 aPosition)
	{
		// Rejects any type too large for the table; negative types are not caught here.
		foreach (int j in someTypes) {
			if (j + 1 > typeCount) {
				return null;
			}
		}
			int index = intsToIndex (someTypes);
			if (modules [index] == null) {
				return null;
			}

			Module.ModuleInfo chosenModule = modules [index] [Random.Range (0, modules [index].Count)];

			GameObject returnModule = Instantiate (chosenModule.obj);
			returnModule.transform.parent = aParent;
			returnModule.transform.localScale = Vector3.one;
			returnModule.transform.localPosition = aPosition;
			// Each rotation step is -120 degrees, so three steps make a full turn.
			returnModule.transform.localEulerAngles = new Vector3 (0, chosenModule.rotation * -120, 0);
			if (chosenModule.mirror) {
				returnModule.transform.localScale = new Vector3 (-1, 1, 1);
			}

		return returnModule;
	}

	public GameObject GetColoredModule (int[] someTypes, Transform aParent, Vector3 aPosition, Brush[]someBrushes, int[]someHeights, bool debug = false)
	{
		foreach (int j in someTypes) {
			if (j + 1 > typeCount) {
				return null;
			}
		}

		int index = intsToIndex (someTypes);
		// Guards against indices outside the table, which negative types can produce.
		if (index > (modules.Length - 1) || index < 0) {
			if (debug) {
				print("module query out of range " + DebugTypes (someTypes));
			}
			return null;
		}

		if (modules [index] == null) {
			if (debug) {
				print("no module of type " + DebugTypes (someTypes));
			}
			return null;
		}

		Module.ModuleInfo chosenModule = modules [index] [Random.Range (0, modules [index].Count)];

		GameObject returnModule = Instantiate (chosenModule.obj);
		returnModule.transform.localScale = Vector3.one;
		returnModule.transform.localPosition = aPosition;
		returnModule.transform.localEulerAngles = new Vector3 (0, chosenModule.rotation * -120, 0);
		if (chosenModule.mirror) {
			returnModule.transform.localScale = new Vector3 (-1, 1, 1);
		}

		// Attaches a Module that records the chosen entry, this dealer and the requested types.
		Module moduleComponent = returnModule.AddComponent<Module> ();
		moduleComponent.moduleInfo = chosenModule;
		moduleComponent.moduleDealer = this;
		moduleComponent.type = someTypes;
		
		return returnModule;
	}
	
	public void assignHeightMaterial()
	{
		// Reuses an existing HeightMaterial; otherwise it adds one with a single one-element types
		// entry whose middle is 0.
		if (gameObject.GetComponent<HeightMaterial>()!=null)
		{
			heightMaterial = gameObject.GetComponent<HeightMaterial>();
		}
		else
		{
			heightMaterial = gameObject.AddComponent<HeightMaterial>();
			heightMaterial.moduleDealer = this;
			heightMaterial.types = new HeightMaterial.Ints[]{new HeightMaterial.Ints{ints = new int[1]}};
			heightMaterial.types[0].middle=0;
		}
	}

	void Awake () {
		createEmptyModuleArray ();
		ListModules ();
		// Zero scale hides the template children once they are registered.
		transform.localScale = Vector3.zero;

		assignHeightMaterial();
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
