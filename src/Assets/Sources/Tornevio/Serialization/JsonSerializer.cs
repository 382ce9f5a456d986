/*
 * Thin wrappers over JsonFx that turn objects into JSON text and back. DefaultSerializer is a
 * lazily created shared instance that writes compact output.
 */
using System;
using System.Text;
using JsonFx.Json;

namespace Tornevio.Serialization
{
    public sealed class DefaultSerializer
    {
        private static DefaultSerializer m_instance;

        public static DefaultSerializer Instance
        {
            get
            {
                // Created on first access and reused afterwards.
                if (m_instance == null)
                {
                    m_instance = new DefaultSerializer();
                }
                return m_instance;
            }
        }

        public string SerializeToString(object o)
        {
            return JsonSerializer.Serialize(o, false);
        }

        public object Deserialize(string serializedState,System.Type type)
        {
            return JsonSerializer.DeserializeFromString(serializedState, type);
        }

        public T Deserialize<T>(string serializedState)
        {
            object deserialized = this.Deserialize(serializedState, typeof(T));
            // A null result also fails this test, so deserializing JSON null through this method
            // throws rather than returning default(T).
            if (!(deserialized is T))
            {
                throw new InvalidOperationException(Logs.Fmt("Fail to deserialize to type: {0}", typeof(T)));
            }
            return (T)deserialized;
        }

    }

    public static class JsonSerializer
    {
        /// <summary>
        /// With format true, a writer configured for pretty printing fills a StringBuilder;
        /// otherwise JsonWriter's default compact serialization is used.
        /// </summary>
        public static string Serialize(object o, bool format = false)
        {
            string result;
            if (format)
            {
                StringBuilder sb = new StringBuilder();
                JsonWriterSettings settings = new JsonWriterSettings() { PrettyPrint = true };
                JsonWriter writer = new JsonWriter(sb, settings);
                writer.Write(o);
                result = sb.ToString();
            }
            else
            {
                result = JsonWriter.Serialize(o);
            }
            return result;
        }

        public static object DeserializeFromString(string serializedState, Type t) 
        {
            return JsonReader.Deserialize(serializedState, t);
        }
    }
}
