// Stand-in for the Unity engine, which can't be had here. Like the engine, it calls a component's
// Awake and OnDestroy, public or not.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            Send(obj, "OnDestroy");
        }

        internal static void Send(Object obj, string message)
        {
            obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(obj, null);
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { name = name };
            Send(component, "Awake");
            return component;
        }
    }
}
