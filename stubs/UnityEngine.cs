// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: only the types and
// members that src/ calls, enough to run the library outside Unity.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// There are no scenes outside Unity, so there is nothing to keep across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class Component : Object { }

    public class MonoBehaviour : Component { }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// The name only labels the object in Unity's editor, so it is not kept.
        /// </summary>
        public GameObject(string name) { }

        public T AddComponent<T>() where T : Component, new()
        {
            return new T();
        }
    }

    /// <summary>
    /// Writes the Unity log to the console: messages to standard output, warnings and errors to
    /// standard error.
    /// </summary>
    public static class Debug
    {
        public static void LogFormat(string format, params object[] args)
        {
            Console.Out.WriteLine(format, args);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Hands on to Newtonsoft.Json, which, like JsonUtility, reads and writes public fields.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
