// Stand-in for the Unity engine, which is not rebuilt here: only the members that the scripts in src/,
// the start in example/ and the tests call, each doing the engine's part in the plainest way.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public enum KeyCode { Mouse0, W, A, S, D, Space }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    // The start moves the clock.
    public static class Time
    {
        public static float time;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new(), last = new();
        internal static float mouseX;
        public static Vector3 mousePosition;

        // For the start: the keys held and the sideways mouse movement of the coming frame.
        public static void SetFrame(IEnumerable<KeyCode> keys, float mouseXMovement) {
            last = held;
            held = new(keys);
            mouseX = mouseXMovement;
            mousePosition.x += mouseXMovement;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
        public static bool GetKeyUp(KeyCode key) => last.Contains(key) && !held.Contains(key);
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseX : 0;
    }

    // For the start: the objects in the scene, and a new empty scene with the clock, input and cursor as at launch.
    public static class Scene
    {
        internal static List<GameObject> objects = new();

        public static void Clear() {
            objects.Clear();
            Time.time = 0;
            Input.held.Clear();
            Input.last.Clear();
            Input.mouseX = 0;
            Input.mousePosition = default;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal float this[int i] => i == 0 ? x : i == 1 ? y : z;

        public static Vector3 operator -(Vector3 v) => new(-v.x, -v.y, -v.z);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        private N.Quaternion q;

        // Turns around z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z) =>
            new() { q = N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180) };

        public static Quaternion operator *(Quaternion a, Quaternion b) => new() { q = a.q * b.q };

        internal Vector3 Turn(float x, float y, float z) {
            var v = N.Vector3.Transform(new N.Vector3(x, y, z), q);
            return new(v.X, v.Y, v.Z);
        }

        // Angles in 0..360 that rebuild this rotation; at x = 90 or 270, y and z turn about one axis, so y is 0.
        public Vector3 eulerAngles {
            get {
                Vector3 f = Turn(0, 0, 1), r = Turn(1, 0, 0), u = Turn(0, 1, 0);
                double c = Math.Sqrt(f.x * f.x + f.z * f.z);
                bool locked = c < 1e-4;
                return new(Degrees(Math.Atan2(-f.y, c)), locked ? 0 : Degrees(Math.Atan2(f.x, f.z)),
                    Degrees(locked ? Math.Atan2(-u.x, r.x) : Math.Atan2(r.y, u.y)));
            }
        }

        private static float Degrees(double radians) => ((float)(radians * 180 / Math.PI) % 360 + 360) % 360;
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    // No parent is modelled, so the local place and rotation are the world ones.
    public class Transform : Component
    {
        public Vector3 position, localScale = new(1, 1, 1);
        public Quaternion rotation = Quaternion.Euler(0, 0, 0);
        public Vector3 localPosition { get => position; set => position = value; }
        public Quaternion localRotation { get => rotation; set => rotation = value; }
        public Vector3 forward => rotation.Turn(0, 0, 1);
        public Vector3 right => rotation.Turn(1, 0, 0);
        public Vector3 up => rotation.Turn(0, 1, 0);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // The engine's log (Debug.Log), written to standard error.
        public static void print(object message) => Console.Error.WriteLine(message);
    }

    public class Rigidbody : Component { }

    public class BoxCollider : Component { }

    public class AudioSource : Behaviour { }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class GameObject
    {
        public string name, tag = "Untagged";
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        private readonly List<Component> components = new();

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Scene.objects.Add(this);
        }

        public static GameObject Find(string name) => Scene.objects.FirstOrDefault(g => g.activeSelf && g.name == name);

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;

        // Calls the method of that name, private ones included, on each script of the object.
        public void SendMessage(string methodName, object value = null) {
            foreach (var component in components) {
                var method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { value }, null);
            }
        }
    }

    public static class Physics
    {
        // True when the ray meets, within maxDistance along a unit direction, the box of an active object with a
        // BoxCollider, centred on its position and sized by its localScale.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
            Scene.objects.Any(g => g.activeSelf && g.GetComponent<BoxCollider>() != null && Meets(origin, direction, maxDistance, g.transform));

        private static bool Meets(Vector3 origin, Vector3 direction, float maxDistance, Transform box) {
            double near = 0, far = maxDistance;
            for (int i = 0; i < 3; i++) {
                double low = (box.position[i] - box.localScale[i] / 2 - origin[i]) / (double)direction[i];
                double high = (box.position[i] + box.localScale[i] / 2 - origin[i]) / (double)direction[i];
                near = Math.Max(near, Math.Min(low, high));
                far = Math.Min(far, Math.Max(low, high));
            }
            return near <= far;
        }
    }
}
