// Stand-in for the engine's Standard Assets image effects: plain behaviours, as the stand-in draws nothing.
namespace UnityStandardAssets.ImageEffects {
	public class Antialiasing : UnityEngine.MonoBehaviour { }
	public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour { }
}
