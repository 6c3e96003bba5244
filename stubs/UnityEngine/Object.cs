// Stands in for the engine: objects, components, game objects and transforms, with the engine's null
// semantics (a destroyed object compares equal to null) and deep-copying Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool _Destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a._Destroyed;
			bool bn = ReferenceEquals(b, null) || b._Destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		internal virtual Object _Copy() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original)
		{
			// Copying a component gives only a shallow clone that is still tied to the original
			// game object, unlike the engine, which clones the whole game object.
			Object copy = original._Copy();
			GameObject go = copy as GameObject;
			if (go != null) go._AddToScene();
			return copy;
		}

		/// <summary>Marks the object destroyed at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null)) return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			Host._Destroyed.Add(obj);
		}

		/// <summary>
		/// No OnDisable or OnDestroy message is sent in this stub, unlike the engine.
		/// </summary>
		internal virtual void _DestroyNow() { _Destroyed = true; }
	}

	public class Component : Object
	{
		internal GameObject _GameObject;
		public GameObject gameObject { get { return _GameObject; } }
		public Transform transform { get { return _GameObject.transform; } }
		public Renderer renderer { get { return _GameObject.renderer; } }
		internal override Object _Copy() { return (Object)MemberwiseClone(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> _Components = new List<Component>();
		internal bool _InScene;
		/// <summary>
		/// Nothing in this stub reads this flag, so an inactive object's behaviours still get
		/// Update and OnGUI, unlike the engine.
		/// </summary>
		public bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			_Attach(new Transform());
			_AddToScene();
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			_Attach(new Transform());
			if (inScene) _AddToScene();
		}

		public Transform transform { get { return (Transform)_Components[0]; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		internal T _Attach<T>(T c) where T : Component
		{
			c._GameObject = this;
			c.name = name;
			_Components.Add(c);
			if (c is MonoBehaviour && _InScene) Host._Behaviours.Add(c as MonoBehaviour);
			return c;
		}

		internal void _AddToScene()
		{
			if (_InScene) return;
			_InScene = true;
			Host._Objects.Add(this);
			foreach (Component c in _Components)
			{
				if (c is MonoBehaviour) Host._Behaviours.Add((MonoBehaviour)c);
			}
			foreach (Transform t in transform._Children) t.gameObject._AddToScene();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			// No Awake or OnEnable is sent in this stub, and Start in the next frame is the first
			// message; the engine calls Awake at once.
			return _Attach(new T());
		}

		/// <summary>Adds the component class of that name, from any loaded assembly.</summary>
		public Component AddComponent(string className)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
				.FirstOrDefault(t => t.Name == className && typeof(Component).IsAssignableFrom(t));
			if (type == null)
			{
				Debug.LogError("AddComponent: no class named " + className);
				return null;
			}
			return _Attach((Component)Activator.CreateInstance(type));
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in _Components)
			{
				if (c is T && !c._Destroyed) return (T)c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> list = new List<T>();
			_Collect(list);
			return list.ToArray();
		}

		void _Collect<T>(List<T> list) where T : Component
		{
			foreach (Component c in _Components)
			{
				if (c is T && !c._Destroyed) list.Add((T)c);
			}
			foreach (Transform t in transform._Children) t.gameObject._Collect(list);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<Renderer>();
			// Every primitive gets a box collider here, unlike the engine, which gives the other
			// primitive types their own collider kinds.
			go._Attach(new BoxCollider());
			return go;
		}

		/// <summary>Copies the object, its components and its children.</summary>
		internal override Object _Copy()
		{
			// The copy keeps the original's name, where the engine appends (Clone). Copied
			// behaviours also keep their started flag, so the copy of a started behaviour never
			// gets Start.
			GameObject go = new GameObject(name, false);
			go.active = active;
			go._Components.Clear();
			foreach (Component c in _Components)
			{
				Component cc = (Component)c._Copy();
				cc._GameObject = go;
				go._Components.Add(cc);
			}
			Transform t = go.transform;
			t._Parent = null;
			t._Children = new List<Transform>();
			foreach (Transform child in transform._Children)
			{
				GameObject cgo = (GameObject)child.gameObject._Copy();
				cgo.transform._Parent = t;
				t._Children.Add(cgo.transform);
			}
			return go;
		}

		internal override void _DestroyNow()
		{
			_Destroyed = true;
			foreach (Component c in _Components) c._Destroyed = true;
			foreach (Transform t in transform._Children.ToArray()) t.gameObject._DestroyNow();
			Transform p = transform._Parent;
			if (p != null) p._Children.Remove(transform);
			Host._Objects.Remove(this);
		}
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }

	/// <summary>The collider of a primitive cube: a unit box in the object's own space.</summary>
	internal class BoxCollider : Component { }

	public class Transform : Component
	{
		internal Transform _Parent;
		internal List<Transform> _Children = new List<Transform>();
		internal Vector3 _LocalPosition = Vector3.zero;
		internal Quaternion _LocalRotation = Quaternion.identity;
		internal Vector3 _LocalScale = Vector3.one;

		public Vector3 localPosition { get { return _LocalPosition; } set { _LocalPosition = value; } }
		public Quaternion localRotation { get { return _LocalRotation; } set { _LocalRotation = value; } }
		public Vector3 localScale { get { return _LocalScale; } set { _LocalScale = value; } }

		internal Vector3 _LossyScale
		{
			get { return _Parent == null ? _LocalScale : Vector3._Scale(_Parent._LossyScale, _LocalScale); }
		}

		public Vector3 position
		{
			get
			{
				if (_Parent == null) return _LocalPosition;
				return _Parent.position + _Parent.rotation._Rotate(Vector3._Scale(_Parent._LossyScale, _LocalPosition));
			}
			set
			{
				if (_Parent == null) { _LocalPosition = value; return; }
				Vector3 d = Quaternion._Inverse(_Parent.rotation)._Rotate(Vector3._Sub(value, _Parent.position));
				_LocalPosition = Vector3._Divide(d, _Parent._LossyScale);
			}
		}

		public Quaternion rotation
		{
			get { return _Parent == null ? _LocalRotation : _Parent.rotation * _LocalRotation; }
			set { _LocalRotation = _Parent == null ? value : Quaternion._Inverse(_Parent.rotation) * value; }
		}

		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent
		{
			get { return _Parent; }
			set
			{
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = _LossyScale;
				if (_Parent != null) _Parent._Children.Remove(this);
				_Parent = value;
				if (value != null) value._Children.Add(this);
				position = pos;
				rotation = rot;
				_LocalScale = value == null ? scale : Vector3._Divide(scale, value._LossyScale);
			}
		}

		public int childCount { get { return _Children.Count; } }
		public Transform GetChild(int index) { return _Children[index]; }

		public void LookAt(Transform target, Vector3 worldUp)
		{
			Vector3 f = Vector3._Sub(target.position, position);
			if (Vector3._Dot(f, f) < 1e-12f) return;
			rotation = Quaternion._LookRotation(f, worldUp);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Quaternion q = Quaternion.AngleAxis(eulerAngles.z, Vector3.forward);
			q = Quaternion.AngleAxis(eulerAngles.x, Vector3.right) * q;
			q = Quaternion.AngleAxis(eulerAngles.y, Vector3.up) * q;
			_LocalRotation = _LocalRotation * q;
		}

		public void Translate(Vector3 translation)
		{
			position = position + rotation._Rotate(translation);
		}

		internal override Object _Copy()
		{
			Transform t = (Transform)MemberwiseClone();
			return t;
		}
	}
}
