// Stand-in for Unity's engine, which can't run here: the frame loop, input, ray casts against boxes,
// and the components that src/ sets. No physics simulation, gravity, wheel forces or rendering:
// whoever plays physics sets Rigidbody.velocity and places the objects.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The engine's part: the host runs a frame with each call of Frame
    public static class Engine
    {
        // Every object in play, in the order it was made
        public static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        // Objects made or destroyed during a frame count from the next one
        public static void Frame()
        {
            List<MonoBehaviour> behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (started.Add(behaviour))
                {
                    call(behaviour, "Start");
                }
            }
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
            {
                behaviours.ForEach(behaviour => call(behaviour, message));
            }
            Input.keysDown.Clear();
        }

        private static void call(MonoBehaviour behaviour, string message) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }

    public enum KeyCode { Space, Tab }

    // The host sets the keys pressed in a frame and the axes
    public static class Input
    {
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer }

    public static class Application
    {
        // The host sets it
        public static string dataPath;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    public static class Time
    {
        // One physics step a frame
        public static float deltaTime => 0.02f;
    }

    public static class Physics
    {
        // The nearest box of an active object in play that the ray meets within maxDistance; a ray
        // that starts inside a box doesn't hit it
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            direction *= 1 / direction.magnitude;
            foreach (BoxCollider box in Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<BoxCollider>()))
            {
                Quaternion inverse = Quaternion.Inverse(box.transform.rotation);
                Vector3 start = inverse * (origin - box.transform.position) - box.center, way = inverse * direction;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int axis = 0; axis < 3; axis++)
                {
                    float low = (-box.size[axis] / 2 - start[axis]) / way[axis], high = (box.size[axis] / 2 - start[axis]) / way[axis];
                    near = System.Math.Max(near, System.Math.Min(low, high));
                    far = System.Math.Min(far, System.Math.Max(low, high));
                }
                if (near >= 0 && near <= far && near <= maxDistance && (hitInfo.collider == null || near < hitInfo.distance))
                {
                    hitInfo.distance = near;
                    hitInfo.collider = box;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public struct RaycastHit
    {
        public float distance;
        public BoxCollider collider;
    }

    // A box, center and size in its object's own axes
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size;
    }

    public class WheelCollider : Component
    {
        public float steerAngle, motorTorque, brakeTorque;

        // Its position, and its rotation turned by the steering angle about its up axis
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount => positions.Length;

        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();

        public Vector3 GetPosition(int index) => positions[index];
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.black;
    }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
    }
}
