// A stand-in for the game engine that hosts the scripts: only the UnityEngine names they use and
// the few that a host needs. No physics, rendering or parent-child hierarchy; the world is one flat
// ground at y = 0, and the host sets the input, the frame time and what the wheel physics reports.
using System;
using System.Collections.Generic;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {
	public class SerializeField : Attribute {
	}

	public class RequireComponent : Attribute {
		public Type type;

		public RequireComponent(Type type) {
			this.type = type;
		}
	}

	public enum Space {
		World,
		Self
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }

		public void Normalize() {
			float length = (float)Math.Sqrt(sqrMagnitude);
			this = length > 1e-5f ? this * (1 / length) : new Vector3();
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public override string ToString() {
			return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion {
		const float radians = (float)(Math.PI / 180);
		N.Quaternion value;

		Quaternion(N.Quaternion value) {
			this.value = value;
		}

		public static Quaternion identity { get { return new Quaternion(N.Quaternion.Identity); } }

		// Degrees, turned about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) {
			return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * radians, x * radians, z * radians));
		}

		internal static Quaternion AngleAxis(float angle, Vector3 axis) {
			return new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(new N.Vector3(axis.x, axis.y, axis.z)), angle * radians));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.value * b.value); }

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			N.Vector3 turned = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), q.value);
			return new Vector3(turned.X, turned.Y, turned.Z);
		}
	}

	public class Transform {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		Vector3 eulerAngles;

		// With no parents, local is world.
		public Vector3 localEulerAngles {
			get { return eulerAngles; }
			set { eulerAngles = value; rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 point) {
			return position + rotation * point;
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo) {
			Quaternion turn = Quaternion.AngleAxis(angle, axis);
			rotation = relativeTo == Space.Self ? rotation * turn : turn * rotation;
		}
	}

	public class GameObject {
		public string name;
		public Transform transform = new Transform();
		List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		// Adds first what the type's [RequireComponent] names and the object lacks.
		Component AddComponent(Type type) {
			foreach(RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if(components.Find(c => required.type.IsInstanceOfType(c)) == null) {
					AddComponent(required.type);
				}
			}
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			return (T)components.Find(c => c is T);
		}

		// Calls the method of that name, public or not, on each component that has it.
		public void SendMessage(string methodName) {
			foreach(Component component in components.ToArray()) {
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
				if(method != null) {
					method.Invoke(component, null);
				}
			}
		}
	}

	public class Component {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
	}

	public class MonoBehaviour : Component {
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 centerOfMass;
	}

	public class WheelCollider : Component {
		public Vector3 center;
		public float radius;
		public float suspensionDistance;
		public float steerAngle;
		public float motorTorque;
		public float brakeTorque;
		// Reported by the engine's physics; here the host sets them.
		public float rpm;
		public bool isGrounded;
	}

	public struct RaycastHit {
		public float distance;
	}

	public static class Physics {
		// Intersects the ray with the ground at y = 0, which is hit only from above.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			float downward = -direction.y / (float)Math.Sqrt(direction.sqrMagnitude);
			if(origin.y < 0 || !(downward > 0)) {
				return false;
			}
			hitInfo.distance = origin.y / downward;
			return hitInfo.distance <= maxDistance;
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public static class Input {
		// The engine's default axes; the host sets their values.
		public static Dictionary<string, float> axes = new Dictionary<string, float> { { "Horizontal", 0 }, { "Vertical", 0 }, { "Jump", 0 } };

		public static float GetAxis(string axisName) {
			float value;
			if(!axes.TryGetValue(axisName, out value)) {
				throw new ArgumentException(string.Format("No input axis named {0} is set up", axisName));
			}
			return value;
		}
	}

	public static class Debug {
		public static void LogError(object message) {
			Console.WriteLine("Error: " + message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("Warning: " + message);
		}
	}
}
