// Stand-in for the Unity engine (the host these scripts run in; it cannot be had here).
// It holds only the members the game's code calls, each doing its plain work; it plays the
// Windows editor, with the project folder as the working directory.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero
        {
            get { return new Vector2(0, 0); }
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }
    }

    public static class Mathf
    {
        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }
    }

    public class Object
    {
        public string name { get; set; }
    }

    public class Texture2D : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; set; }
    }

    /// <summary>
    /// Assets under Assets/Resources of the working directory, found by path without extension.
    /// </summary>
    public static class Resources
    {
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        private static string Root
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources"); }
        }

        private static Object LoadFile(string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            bool image = Array.IndexOf(imageExtensions, extension) >= 0;
            // Unlike Unity, which loads the image's pixels into the Texture2D, this stub returns a
            // Texture2D carrying only the file's name.
            if (image && type.IsAssignableFrom(typeof(Texture2D)))
                return new Texture2D { name = name };
            // A text asset's contents are read from disk at load time, with no caching between
            // calls.
            if (!image && type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset { name = name, text = File.ReadAllText(file) };
            return null;
        }

        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(Root, path);
            string folder = Path.GetDirectoryName(file);
            if (!Directory.Exists(folder))
                return null;
            foreach (string candidate in Directory.GetFiles(folder, Path.GetFileName(file) + ".*"))
            {
                Object asset = LoadFile(candidate, type);
                if (asset != null)
                    return asset;
            }
            return null;
        }

        public static Object[] LoadAll(string path, Type type)
        {
            List<Object> assets = new List<Object>();
            string folder = Path.Combine(Root, path);
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Object asset = LoadFile(file, type);
                    if (asset != null)
                        assets.Add(asset);
                }
            }
            return assets.ToArray();
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// A whole number from min up to, but not including, max.
        /// </summary>
        public static int Range(int min, int max)
        {
            lock (random)
                return max <= min ? min : random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        OSXWebPlayer,
        OSXDashboardPlayer,
        WindowsWebPlayer,
        WindowsEditor,
        IPhonePlayer
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.WindowsEditor; }
        }

        public static string dataPath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); }
        }
    }

    /// <summary>
    /// Editor GUI: nothing is drawn.
    /// </summary>
    public static class GUILayout
    {
        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Label(string text)
        {
        }

        /// <summary>
        /// Unity draws an editable field and returns whatever the user typed. This stub draws
        /// nothing and always returns the text it was given.
        /// </summary>
        public static string TextField(string text)
        {
            return text;
        }
    }
}
