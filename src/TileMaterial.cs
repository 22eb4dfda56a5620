using UnityEngine;

/// <summary>
/// Holds the module dealer of a brush's tile pieces and does nothing at run time.
/// </summary>
public class TileMaterial : MonoBehaviour {
	public ModuleDealer moduleDealer;
}
