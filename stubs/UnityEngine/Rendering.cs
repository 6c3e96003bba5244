// Stands in for the engine: renderers, materials, lights, particles and animation hold their values and
// draw nothing. The camera's ray and viewport maths and the ray test against primitive cubes are real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Rendering, animation, camera and physics types that only hold values, with real maths only
	/// in Camera's screen, viewport and world projection and in the Physics ray test against
	/// objects that carry a BoxCollider.
	/// </summary>
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, whereas Unity gives null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public int renderQueue;
		internal Dictionary<string, object> _Values = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }

		/// <summary>
		/// Only the dictionary is written, so SetColor("_Color", c) leaves the color field
		/// unchanged here, while in Unity both are the same property.
		/// </summary>
		public void SetColor(string propertyName, Color color) { _Values[propertyName] = color; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { _Values[propertyName + "_ST.offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { _Values[propertyName + "_ST.scale"] = scale; }

		internal override Object _Copy()
		{
			Material m = (Material)MemberwiseClone();
			m._Values = new Dictionary<string, object>(_Values);
			return m;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		Material[] _Materials = { new Material(null) };

		public Material material
		{
			// Gives the shared stored material itself, whereas Unity clones it for this renderer
			// on first access.
			get { return _Materials.Length > 0 ? _Materials[0] : null; }
			set { _Materials = new Material[] { value }; }
		}
		public Material[] materials { get { return _Materials; } set { _Materials = value; } }

		internal override Object _Copy()
		{
			Renderer r = (Renderer)MemberwiseClone();
			r._Materials = _Materials.Select(m => m == null ? null : (Material)m._Copy()).ToArray();
			return r;
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen;
	}

	public class ParticleRenderer : Renderer
	{
		public float maxParticleSize;
	}

	public class TrailRenderer : Renderer
	{
		public float time, startWidth, endWidth;
		public bool autodestruct;
	}

	public class Mesh : Object { }

	public enum LightType { Spot, Directional, Point }
	public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

	public class Light : Behaviour
	{
		public LightType type;
		public float intensity = 1f;
		public float range = 10f;
		public LightRenderMode renderMode;
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minSize, maxSize, minEmission, maxEmission;
		public bool rndRotation;

		/// <summary>
		/// Both overloads are empty and no particle is made, unlike Unity's legacy emitter.
		/// </summary>
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { }
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity) { }
	}

	public class EllipsoidParticleEmitter : ParticleEmitter { }

	public class ParticleAnimator : Component
	{
		public Vector3 worldRotationAxis, localRotationAxis, rndForce, force;
		public float sizeGrow, damping;
		public bool doesAnimateColor;
		public Color[] colorAnimation;
	}

	public class AnimationClip : Object
	{
		internal float _Length;
	}

	public class AnimationState
	{
		internal AnimationClip _Clip;
		public string name;
		public float speed = 1f;
		public float length { get { return _Clip._Length; } }
	}

	/// <summary>Clips by name; playing only records which clip runs and since when.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		internal List<AnimationState> _States = new List<AnimationState>();
		string _Playing;
		float _Since;

		public AnimationState this[string name] { get { return _States.FirstOrDefault(s => s.name == name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			_States.RemoveAll(s => s.name == newName);
			_States.Add(new AnimationState { _Clip = clip, name = newName });
		}

		public bool Play(string animation)
		{
			if (this[animation] == null) return false;
			_Playing = animation;
			_Since = Time.time;
			return true;
		}

		public void CrossFade(string animation, float fadeLength)
		{
			// fadeLength is ignored and the clip switches at once, where Unity blends over that
			// time.
			Play(animation);
		}

		public void Stop() { _Playing = null; }

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && _Playing == name && (Time.time - _Since) * s.speed < s.length;
		}

		public IEnumerator GetEnumerator() { return _States.GetEnumerator(); }

		internal override Object _Copy()
		{
			Animation a = (Animation)MemberwiseClone();
			a._States = _States.Select(s => new AnimationState { _Clip = s._Clip, name = s.name, speed = s.speed }).ToList();
			return a;
		}
	}

	public struct Ray
	{
		internal Vector3 _Origin, _Direction;
		public Vector3 origin { get { return _Origin; } }
		public Vector3 direction { get { return _Direction; } }
	}

	public struct RaycastHit
	{
		internal Transform _Transform;
		public Transform transform { get { return _Transform; } }
	}

	/// <summary>A pinhole camera looking along its +z, with a vertical field of view.</summary>
	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float fieldOfView = 60f;

		float _Aspect { get { return (rect.width * Screen.width) / (rect.height * Screen.height); } }
		float _Tan { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); } }

		/// <summary>From a screen point in pixels (bottom left origin).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			float vx = (position.x - rect.x * Screen.width) / (rect.width * Screen.width);
			float vy = (position.y - rect.y * Screen.height) / (rect.height * Screen.height);
			Vector3 d = new Vector3((vx * 2f - 1f) * _Tan * _Aspect, (vy * 2f - 1f) * _Tan, 1f);
			return new Ray { _Origin = transform.position, _Direction = Vector3._Normalize(transform.rotation._Rotate(d)) };
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion._Inverse(transform.rotation)._Rotate(Vector3._Sub(position, transform.position));
			return new Vector3((p.x / (p.z * _Tan * _Aspect) + 1f) / 2f, (p.y / (p.z * _Tan) + 1f) / 2f, p.z);
		}
	}

	public static class Physics
	{
		/// <summary>The nearest primitive cube in the scene that the ray hits.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float best = float.MaxValue;
			foreach (GameObject go in Host._Objects)
			{
				if (go._Destroyed || !go.active || go.GetComponent<BoxCollider>() == null) continue;
				Transform t = go.transform;
				Quaternion inv = Quaternion._Inverse(t.rotation);
				Vector3 s = t._LossyScale;
				Vector3 o = Vector3._Divide(inv._Rotate(Vector3._Sub(ray._Origin, t.position)), s);
				Vector3 d = Vector3._Divide(inv._Rotate(ray._Direction), s);
				float near = 0f, far = float.MaxValue;
				if (!_Slab(o.x, d.x, ref near, ref far) || !_Slab(o.y, d.y, ref near, ref far) || !_Slab(o.z, d.z, ref near, ref far)) continue;
				if (near < best)
				{
					best = near;
					hitInfo._Transform = t;
				}
			}
			return hitInfo._Transform != null;
		}

		static bool _Slab(float o, float d, ref float near, ref float far)
		{
			if (Math.Abs(d) < 1e-9f) return o >= -0.5f && o <= 0.5f;
			float t1 = (-0.5f - o) / d, t2 = (0.5f - o) / d;
			if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
			near = Math.Max(near, t1);
			far = Math.Min(far, t2);
			return near <= far;
		}
	}
}
