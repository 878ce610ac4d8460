// Stand-in for Unity's engine, which can't run here: the objects of a scene, their components and
// transforms. Scale is kept but not applied to positions.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // Copies the object with its children and components, and points every field of a copied
        // component that referred to something inside the original at its copy
        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<Object, Object>();
            // The copy keeps the original's name here, whereas Unity names a clone after its
            // original with "(Clone)" added.
            GameObject copy = clone(original, null, copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object replacement))
                    {
                        field.SetValue(component, replacement);
                    }
                }
            }
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            // The copy is always made active here, whereas Unity gives a clone the original's
            // active state.
            copy.activeSelf = true;
            return copy;
        }

        private static GameObject clone(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = (GameObject)original.MemberwiseClone();
            copies[original] = copy;
            copy.components = new List<Component>();
            foreach (Component component in original.components)
            {
                var componentCopy = (Component)component.MemberwiseClone();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                copies[component] = componentCopy;
            }
            copy.transform = (Transform)copies[original.transform];
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = parent;
            parent?.children.Add(copy.transform);
            Engine.objects.Add(copy);
            foreach (Transform child in original.transform.children)
            {
                clone(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        // The object and its children leave play
        public static void Destroy(GameObject obj)
        {
            // The object leaves play at once, whereas Unity delays destruction until after the
            // current frame's updates.
            Engine.objects.Remove(obj);
            foreach (Transform child in obj.transform.children)
            {
                Destroy(child.gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Any string can be set here, whereas Unity throws when a tag that is not defined in the
        /// project is assigned.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; internal set; }
        internal bool activeSelf = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only flips the flag, whereas Unity also sends OnEnable or OnDisable to the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // A transform added, such as a RectTransform, takes the place of the one the object had
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform added)
            {
                components.Remove(transform);
                transform = added;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public string tag => gameObject.tag;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        // Setting the parent keeps the world position and rotation
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Matches only a direct child's exact name, whereas Unity's Find also takes a
        /// slash-separated path to deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(child => child.name == n);

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
    }

    public class RectTransform : Transform
    {
    }
}
