// Stand-in for Unity's UnityEngine.JsonUtility: JSON text of an object's serialized fields, by the
// stand-in's serializer (Unity's rules); references to Unity objects are written by instance id.
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Indented output here uses two spaces per level, as System.Text.Json does by default,
        /// while Unity's pretty print indents by four.
        /// </summary>
        private static readonly JsonSerializerOptions s_Compact = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonSerializerOptions s_Pretty = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            if (obj is Object unityObject && !(unityObject is MonoBehaviour || unityObject is ScriptableObject))
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            var data = Serializer.Write(obj);
            return data.ToJsonString(prettyPrint ? s_Pretty : s_Compact);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return Serializer.ReadNew(Parse(json), type);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            Serializer.Read(Parse(json), objectToOverwrite);
        }

        private static JsonObject Parse(string json)
        {
            return JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("JSON parse error: the text is not an object.");
        }
    }
}
