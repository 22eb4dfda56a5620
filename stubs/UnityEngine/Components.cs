// Stand-in for the Unity engine: particles, sound, curves and colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	/// <summary>Emitted particles age each frame and die after their lifetime; nothing is drawn.</summary>
	public class ParticleSystem : Component {
		/// <summary>
		/// This particle holds only its remaining lifetime, unlike Unity's Particle, which also
		/// carries position, velocity, colour and size.
		/// </summary>
		public struct Particle {
			public float remainingLifetime;
		}
		readonly List<Particle> live = new List<Particle>();
		public Color startColor { get; set; } = Color.white;
		public float startLifetime { get; set; } = 5;
		public int maxParticles { get; set; } = 1000;
		public int particleCount => live.Count;

		public void Emit(int count) {
			for (int i = 0; i < count && live.Count < maxParticles; i++)
				live.Add(new Particle { remainingLifetime = startLifetime });
		}

		public int GetParticles(Particle[] particles) {
			int n = System.Math.Min(particles.Length, live.Count);
			live.CopyTo(0, particles, 0, n);
			return n;
		}

		void Update() {
			for (int i = 0; i < live.Count; i++) live[i] = new Particle { remainingLifetime = live[i].remainingLifetime - Time.deltaTime };
			live.RemoveAll(p => p.remainingLifetime <= 0);
		}
	}

	public class AudioClip : Object { }

	// Plays nothing: the stand-in has no sound device.
	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1;
		public bool playOnAwake { get; set; } = true;
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public struct Keyframe {
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>Hermite interpolation between keys by their tangents; flat outside the first and last key.</summary>
	public class AnimationCurve {
		readonly Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
		public float Evaluate(float time) {
			if (keys.Length == 0) return 0;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++) {
				Keyframe a = keys[i - 1], b = keys[i];
				if (time > b.time) continue;
				float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
			}
			return keys[keys.Length - 1].value;
		}
	}

	public class Collider : Component {
		public bool enabled { get; set; } = true;
	}

	public class SphereCollider : Collider {
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }

		// Hits the sphere's surface from outside, only while the collider is enabled.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = default;
			if (!enabled) return false;
			Vector3 c = transform.localToWorldMatrix.MultiplyPoint3x4(center), o = ray.origin - c;
			float b = Vector3.Dot(o, ray.direction), q = Vector3.Dot(o, o) - radius * radius, disc = b * b - q;
			if (q < 0 || disc < 0) return false;
			float distance = -b - Mathf.Sqrt(disc);
			if (distance < 0 || distance > maxDistance) return false;
			hitInfo.distance = distance;
			hitInfo.point = ray.GetPoint(distance);
			return true;
		}
	}

	public class CapsuleCollider : Collider {
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2;
		public Vector3 center { get; set; }
	}
}
