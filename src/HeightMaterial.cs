/*
 * Holds a ModuleDealer and serializable groups of type indexes, each with a middle value of 2. Its
 * Unity callbacks are empty.
 */
using UnityEngine;

public class HeightMaterial : MonoBehaviour {
	public ModuleDealer moduleDealer;
	public Ints[] types = {
		new Ints(){
			ints = new int[]{0, 1, 2, 3, 4}
		}
	};
	[System.Serializable]
	public class Ints{
		public int middle = 2;
		public int[] ints = new int[]{0, 1, 2, 3, 4};
	}
	// Use this for initialization
	void Awake () {

	}

	void Start () {

	}

	void Update(){

	}
}
