// Not a Unity type: the host's side of this engine stand-in, the part that a Unity player does itself. It keeps
// the scene's objects and runs a frame when the host asks, on a clock that the host advances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<(MonoBehaviour target, string methodName, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static bool loadScene0;

        //Builds the host's scene 0; SceneManager.LoadScene(0) builds it again on the next frame.
        public static Action scene0;
        //Set by Application.Quit.
        public static bool quit;
        //A click at this screen point makes the GUI.Button under it return true once.
        public static Vector2? click;

        public static float time { get; private set; }

        public static void Frame(float deltaTime)
        {
            if (loadScene0)
            {
                loadScene0 = false;
                foreach (GameObject gameObject in gameObjects.ToArray())
                {
                    Object.DestroyImmediate(gameObject);
                }
                scene0();
            }

            List<MonoBehaviour> components = gameObjects.SelectMany(g => g.components).ToList();
            foreach (MonoBehaviour component in components.Where(c => c.awake && !c.started))
            {
                component.started = true;
                component.SendMessage("Start");
            }

            time += deltaTime;
            foreach (var invoke in invokes.Where(i => i.time <= time).OrderBy(i => i.time).ToList())
            {
                invokes.Remove(invoke);
                invoke.target.SendMessage(invoke.methodName);
            }

            //yield return null waits a frame, a WWW until its download ends.
            foreach (var coroutine in coroutines.ToList())
            {
                coroutines.Remove(coroutine);
                if (!coroutine.owner.destroyed)
                {
                    (coroutine.routine.Current as WWW)?.Wait();
                    if (coroutine.routine.MoveNext())
                    {
                        coroutines.Add(coroutine);
                    }
                }
            }

            foreach (MonoBehaviour component in components)
            {
                component.SendMessage("OnGUI");
            }
            GUI.EndFrame();

            foreach (Object obj in toDestroy.ToList())
            {
                Object.DestroyImmediate(obj);
            }
            toDestroy.Clear();
        }
    }
}
