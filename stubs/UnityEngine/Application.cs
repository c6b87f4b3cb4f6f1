// Stands in for Unity's Application, Screen, Debug, Resources, TextAsset, JsonUtility and SceneManager: what the
// host sets (player settings, device, screen) is plain data; the rest does what Unity does for the SDK's calls.
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get; set; }
        public static string persistentDataPath { get; set; }
        public static string identifier { get; set; }
        public static string version { get; set; }
        public static string companyName { get; set; }
        public static string productName { get; set; }
        public static NetworkReachability internetReachability { get; set; }

        public static void Quit()
        {
            Host.quit = true;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static float dpi { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }

    //The files of the output's Resources/ folder, found by name without extension.
    public static class Resources
    {
        public static Object Load(string path)
        {
            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*");
            return files.Length == 0 ? null : new TextAsset(File.ReadAllBytes(files[0]));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        //The host has one scene: on the next frame it is built again.
        public static void LoadScene(int sceneBuildIndex)
        {
            Host.loadScene0 = true;
        }
    }
}
