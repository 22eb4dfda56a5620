using UnityEngine;

public class BridgeMaterial : MonoBehaviour {
	public ModuleDealer triggerDealer;
	public ModuleDealer bridgeDealer;

	/// <summary>
	/// Lists of trigger and bridge patterns, each starting with a single "000" entry.
	/// </summary>
	public int bridgeMiddle = 0;
	public int [] opp = new int[2];
	public int [] perp = new int[2];
	public string[] triggers = new string[] {
		"000"
	};
	public string[] bridges = new string[] {
		"000"
	};

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
