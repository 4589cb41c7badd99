// Stand-in for the rest of UnityEngine that the project uses (Random, Time, Input, Debug, Resources,
// the inspector attributes) and for the engine's player loop, which the host drives through
// EngineHost.RunFrame: Start for behaviours not yet started, FixedUpdate, the ML-Agents step, the
// physics step, then Update. No renderer, no editor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static void log_exception(Exception e)
        {
            Errors.Add(e);
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static IEnumerable<T> active<T>(List<T> all) where T : Component =>
            all.Where(c => !c.destroyed && c.gameObject.activeInHierarchy);

        /// <summary>
        /// Runs exactly one FixedUpdate, agent step and physics step for each Update, whereas Unity
        /// runs as many fixed steps as elapsed time calls for, which can be none or several per
        /// frame.
        /// </summary>
        public static void RunFrame()
        {
            var objects = GameObject.scene.Where(go => go.activeInHierarchy).ToList();
            var behaviours = objects.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in active(behaviours).Where(b => b.awoken && !b.started).ToList())
            {
                b.started = true;
                b.invoke("Start", null);
            }
            foreach (MonoBehaviour b in active(behaviours)) b.invoke("FixedUpdate", null);
            foreach (Unity.MLAgents.Agent agent in active(behaviours).OfType<Unity.MLAgents.Agent>())
            {
                try { agent.step(); }
                catch (Exception e) { log_exception(e); }
            }
            objects = GameObject.scene.Where(go => go.activeInHierarchy).ToList();
            var bodies = active(objects.SelectMany(go => go.components.OfType<ArticulationBody>()).ToList()).ToList();
            foreach (ArticulationBody body in bodies) body.step_joint(Time.fixedDeltaTime);
            foreach (ArticulationBody body in bodies) body.step_velocity(Time.fixedDeltaTime);
            foreach (Rigidbody rb in active(objects.SelectMany(go => go.components.OfType<Rigidbody>()).ToList()))
                rb.step(Time.fixedDeltaTime);
            foreach (MonoBehaviour b in active(behaviours)) b.invoke("Update", null);
        }

        // Empties the scene, for a host that builds one scene after another.
        public static void Clear()
        {
            foreach (GameObject go in GameObject.scene.ToList()) Object.Destroy(go);
            Errors.Clear();
        }
    }

    // A xorshift generator; InitState repeats a sequence.
    public static class Random
    {
        static uint a, b, c, d;

        static Random() => InitState(Environment.TickCount);

        public static void InitState(int seed)
        {
            a = (uint)seed; b = a * 1812433253u + 1; c = b * 1812433253u + 1; d = c * 1812433253u + 1;
        }

        static uint next()
        {
            uint t = a ^ (a << 11);
            a = b; b = c; c = d;
            return d = d ^ (d >> 19) ^ t ^ (t >> 8);
        }

        // In [0, 1], both ends included.
        public static float value => (float)((double)next() / uint.MaxValue);

        // Both ends included, either order.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // The upper bound excluded; with the bounds reversed, the range runs the other way.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            uint span = (uint)Math.Abs(maxExclusive - minInclusive);
            int step = (int)(next() % span);
            return maxExclusive > minInclusive ? minInclusive + step : minInclusive - step;
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is held at 0.02 here, the same as fixedDeltaTime; in Unity it is the measured
        /// duration of the previous frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        /// <summary>
        /// An axis that was never set gives 0 here, and a set value comes back at once without
        /// smoothing; Unity throws ArgumentException for an axis missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        // Set by the host in place of the keyboard.
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Draws nothing here; in Unity the ray appears as a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    // Loads the blank placeholder prefabs in Resources/<path>.json beside the program: a name,
    // components by type name with their fields, and children. A field that names a GameObject or a
    // component holds the name of a descendant.
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out GameObject prefab))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                prefab = File.Exists(file) ? read(file, Path.GetFileName(path)) : null;
                loaded[path] = prefab;
            }
            return prefab as T;
        }

        static GameObject read(string file, string name)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            var fields = new List<(Component, JsonElement)>();
            GameObject.loading_template = true;
            try
            {
                GameObject root = build(doc.RootElement, name, null, fields);
                foreach (var (component, values) in fields)
                    foreach (JsonProperty p in values.EnumerateObject())
                    {
                        FieldInfo f = component.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        f.SetValue(component, convert(p.Value, f.FieldType, root));
                    }
                return root;
            }
            finally { GameObject.loading_template = false; }
        }

        static GameObject build(JsonElement e, string name, Transform parent, List<(Component, JsonElement)> fields)
        {
            GameObject go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : name);
            if (parent != null) go.transform.attach(parent);
            if (e.TryGetProperty("position", out JsonElement p)) go.transform.localPosition = vector(p);
            if (e.TryGetProperty("rotation", out JsonElement r)) go.transform.localRotation = Quaternion.Euler(vector(r));
            if (e.TryGetProperty("scale", out JsonElement s)) go.transform.localScale = vector(s);
            if (e.TryGetProperty("components", out JsonElement cs))
                foreach (JsonProperty c in cs.EnumerateObject())
                    fields.Add((go.AddComponent(component_type(c.Name)), c.Value));
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                    build(child, null, go.transform, fields);
            return go;
        }

        static Type component_type(string name) =>
            typeof(Component).Assembly.GetType("UnityEngine." + name)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);

        static Vector3 vector(JsonElement e) =>
            new Vector3(e[0].GetSingle(), e[1].GetSingle(), e[2].GetSingle());

        static object convert(JsonElement e, Type type, GameObject root)
        {
            if (type == typeof(Vector3)) return vector(e);
            if (type == typeof(Quaternion)) return Quaternion.Euler(vector(e));
            if (type.IsEnum) return Enum.Parse(type, e.GetString());
            if (type == typeof(bool)) return e.GetBoolean();
            if (type == typeof(GameObject)) return root.hierarchy().First(go => go.name == e.GetString());
            if (typeof(Component).IsAssignableFrom(type))
                return root.hierarchy().First(go => go.name == e.GetString()).GetComponent(type);
            return Convert.ChangeType(e.GetDouble(), type);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenuAttribute : Attribute { public ContextMenuAttribute(string itemName) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspectorAttribute : Attribute { }

    /// <summary>
    /// Only marks a method here and RunFrame never looks for it, whereas Unity calls such static
    /// methods itself when the game loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
