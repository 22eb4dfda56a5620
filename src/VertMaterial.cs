/*
 * Holds a module dealer and an integer type; both methods are empty.
 */
using UnityEngine;

public class VertMaterial : MonoBehaviour
{
	public ModuleDealer moduleDealer;

	public int type;

	void Start()
	{

	}

	void Update()
	{

	}
}
