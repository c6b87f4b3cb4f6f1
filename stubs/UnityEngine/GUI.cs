// Stands in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, Texture2D): nothing is painted. A frame's
// drawing (window titles, label texts, button captions) is printed when it differs from the last frame's, and the
// host's click at a screen point makes the GUI.Button under it return true once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly List<string> drawing = new List<string>();
        static string lastDrawing = "";
        static Vector2 windowOrigin;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            drawing.Add("[" + text + "]");
            windowOrigin = new Vector2(clientRect.x, clientRect.y);
            func(id);
            windowOrigin = Vector2.zero;
            return clientRect;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            drawing.Add(text);
        }

        public static bool Button(Rect position, string text)
        {
            drawing.Add("<" + text + ">");
            Rect onScreen = new Rect(position.x + windowOrigin.x, position.y + windowOrigin.y, position.width, position.height);
            if (Host.click.HasValue && onScreen.Contains(Host.click.Value))
            {
                Host.click = null;
                return true;
            }
            return false;
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
        }

        internal static void EndFrame()
        {
            string frame = string.Join(" ", drawing);
            drawing.Clear();
            if (frame != lastDrawing)
            {
                Console.WriteLine("GUI: " + frame);
                lastDrawing = frame;
            }
        }
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIContent
    {
        public static GUIContent none = new GUIContent();
    }

    //Nothing is painted, so its pixels are not kept.
    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }
}
