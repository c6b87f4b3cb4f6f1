// Stands in for Unity's UnityEngine.Object, GameObject, Transform and MonoBehaviour: just what the MelmeRa SDK
// calls. Messages (Awake, Start, OnGUI, invoked methods) are found by name, private ones too; Host runs the frames.
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        //Gone at the end of the frame.
        public static void Destroy(Object obj)
        {
            Host.toDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                Host.gameObjects.Remove(gameObject);
                foreach (MonoBehaviour component in gameObject.components)
                {
                    component.destroyed = true;
                }
            }
            else if (obj is MonoBehaviour component)
            {
                component.gameObject.components.Remove(component);
            }
        }

        /// <summary>
        /// Components on inactive game objects are returned too, unlike Unity, which leaves out
        /// objects on inactive game objects by default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.gameObjects.Concat<Object>(Host.gameObjects.SelectMany(g => g.components)).OfType<T>().ToArray();
        }

        //A destroyed object is null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed;
            bool yNull = y is null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            Host.gameObjects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public Transform transform { get; } = new Transform();

        public static GameObject Find(string name)
        {
            return Host.gameObjects.Find(g => g.activeSelf && g.name == name);
        }

        //Wakes the component at once on an active object.
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (activeSelf)
            {
                component.Wake();
            }
            return component;
        }

        //An inactive object's components wake when it is activated.
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
            {
                foreach (MonoBehaviour component in components.ToArray())
                {
                    component.Wake();
                }
            }
        }
    }

    public class Transform
    {
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
    }

    public class MonoBehaviour : Object
    {
        internal bool awake;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        /// <summary>
        /// Only Awake is sent. Unity also sends OnEnable to an enabled component as it wakes, and
        /// OnDisable when its object is deactivated, but neither message is ever sent here.
        /// </summary>
        internal void Wake()
        {
            if (!awake)
            {
                awake = true;
                SendMessage("Awake");
            }
        }

        //A destroyed component gets no more calls.
        internal void SendMessage(string methodName)
        {
            // Only this component is searched, and a missing method is skipped silently. Unity's
            // SendMessage calls the method on every MonoBehaviour of the game object and by
            // default logs an error when none has it.
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null && !destroyed)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }

        //Runs to the first yield at once.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Host.coroutines.Add((this, routine));
            }
        }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add((this, methodName, Host.time + time));
        }

        public void CancelInvoke(string methodName)
        {
            Host.invokes.RemoveAll(i => i.target == this && i.methodName == methodName);
        }
    }
}
