// Stand-in for UnityEngine's object model: objects, game objects with their components, and the
// messages (Awake, Update, OnGUI, OnDestroy, …) the engine calls by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> _live = new List<Object>();

        protected Object()
        {
            _live.Add(this);
        }

        public string name { get; set; }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return _live.OfType<T>().ToArray();
        }

        /// <summary>
        /// Unity destroys at the end of the current frame. Here OnDestroy runs and the object
        /// leaves FindObjectsOfType's list at once, along with a game object's components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.SendMessage("OnDestroy");
                _live.RemoveAll(o => o is Component c && c.gameObject == go);
            }
            _live.Remove(obj);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>Creates the component and, as the engine does, runs its Awake at once.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public void SendMessage(string methodName)
        {
            foreach (var behaviour in _components.OfType<MonoBehaviour>().ToList())
                behaviour.Send(methodName);
        }
    }

    /// <summary>A pinhole camera at its position, looking along +z.</summary>
    public class Camera : Component
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// Unity gives the first enabled camera tagged MainCamera. With no tags here, the
        /// earliest-created camera still alive is returned.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var eye = transform.position;
            float focal = Screen.height / 2f / MathF.Tan(fieldOfView * MathF.PI / 360f);
            float depth = position.z - eye.z;
            return new Vector3(Screen.width / 2f + focal * (position.x - eye.x) / depth,
                Screen.height / 2f + focal * (position.y - eye.y) / depth, depth);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed here, whereas Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1280;

        public static int height => 720;
    }

    public static class Input
    {
        /// <summary>The keys the host pressed in this frame.</summary>
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return Down.Contains(key);
        }
    }

    public enum KeyCode
    {
        None = 0,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }
}
