// Stand-in for the JsonFx plugin: JsonReader, JsonWriter and JsonWriterSettings, handing on to System.Text.Json.
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json
{
    public class JsonWriterSettings
    {
        public bool PrettyPrint { get; set; }

        static readonly JsonSerializerOptions compact = Make(false), pretty = Make(true);

        internal JsonSerializerOptions Options()
        {
            return PrettyPrint ? pretty : compact;
        }

        static JsonSerializerOptions Make(bool indented)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                IncludeFields = true,
                IgnoreReadOnlyFields = true,
                IgnoreReadOnlyProperties = true,
                WriteIndented = indented
            };
            options.Converters.Add(new JsonStringEnumConverter());
            return options;
        }
    }

    public class JsonWriter
    {
        readonly StringBuilder output;
        readonly JsonWriterSettings settings;

        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            this.output = output;
            this.settings = settings;
        }

        public void Write(object value)
        {
            output.Append(JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType(), settings.Options()));
        }

        public static string Serialize(object value)
        {
            StringBuilder sb = new StringBuilder();
            new JsonWriter(sb, new JsonWriterSettings()).Write(value);
            return sb.ToString();
        }
    }

    public class JsonReader
    {
        public static object Deserialize(string value, Type type)
        {
            return JsonSerializer.Deserialize(value, type, new JsonWriterSettings().Options());
        }
    }
}
