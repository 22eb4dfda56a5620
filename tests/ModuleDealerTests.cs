using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps one scene at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModuleDealerTests {
	static ModuleDealer Dealer(params string[] pieces) {
		SceneManager.CreateScene();
		SceneManager.LoadScene();
		var g = new GameObject("Dealer");
		foreach (string name in pieces) new GameObject(name).transform.SetParent(g.transform);
		return g.AddComponent<ModuleDealer>();
	}

	[Fact]
	public void PiecesAreDealtUnderEveryRotationAndMirror() {
		ModuleDealer dealer = Dealer("X012_h2_0");
		Assert.Equal(3, dealer.typeCount);
		Assert.Equal(Vector3.zero, dealer.transform.localScale);

		// The types as the name reads them are filed with the mirror flag, their reverse without it.
		GameObject asRead = dealer.GetModule(new[] { 0, 1, 2 }, null, Vector3.up);
		Assert.Equal(Vector3.up, asRead.transform.localPosition);
		Assert.Equal(new Vector3(-1, 1, 1), asRead.transform.localScale);
		Assert.Equal(0, asRead.transform.localEulerAngles.y, 3);

		// [0,1,2] turned by one slot is [2,0,1]: the piece turns by -120 degrees.
		GameObject turned = dealer.GetModule(new[] { 2, 0, 1 }, null, Vector3.zero);
		Assert.Equal(240, turned.transform.localEulerAngles.y, 3);

		GameObject reversed = dealer.GetColoredModule(new[] { 2, 1, 0 }, null, Vector3.zero, null, null);
		Assert.Equal(Vector3.one, reversed.transform.localScale);
		Module module = reversed.GetComponent<Module>();
		Assert.False(module.moduleInfo.mirror);
		Assert.Equal(2, module.moduleInfo.height);
		Assert.Same(dealer, module.moduleDealer);

		Assert.Null(dealer.GetModule(new[] { 0, 1, 3 }, null, Vector3.zero));
		Assert.Null(dealer.GetColoredModule(new[] { 0, 0, 0 }, null, Vector3.zero, null, null));
	}
}
