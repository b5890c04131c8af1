/*
 * An Activity is a command line plus named parameters; its id, description, version, engine,
 * settings and app bundles are passed to the CodeOnEngine base. JSON reading goes through the
 * JsonConstructor. ActivityCommandLineConverter lets the command line arrive as one string or as
 * an array, and always writes it back as an array. Clone builds a new Activity through the copy
 * constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Autodesk.Das.Shared.Utility;

namespace Autodesk.Das.Shared.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Activity : CodeOnEngine
    {
        /// <summary>
        /// Creates an Activity from an existing one
        /// </summary>
        /// <param name="item"></param>
        public Activity(Activity item) : base(item.Id.ToString(), item.Description, item.Version, item.Engine, item.Settings, item.AppBundles)
        {
            // The new Activity shares the same command-line array and parameter dictionary
            // instances as the source.
            CommandLine = item.CommandLine;
            Parameters = item.Parameters;
        }

        /// <summary>
        /// Json.NET calls this constructor, matching its parameter names to JSON property names;
        /// optional parameters left out of the JSON arrive as null.
        /// </summary>
        [JsonConstructor]
        public Activity(string id, string description, int? version, AliasId engine,
            string[] commandLine, IReadOnlyDictionary<Name, Parameter> parameters = null,
            IReadOnlyDictionary<Name, ISetting> settings = null, IReadOnlyList<AliasId> apps = null
        ) : base(id, description, version, engine, settings, apps)
        {
            CommandLine = commandLine;
            Parameters = parameters;
        }


        /// <summary>
        /// Required.Always makes deserialization fail when commandLine is absent; the converter
        /// accepts either a string or an array.
        /// </summary>
        [JsonProperty("commandLine", Required = Required.Always)]
        [JsonConverter(typeof(ActivityCommandLineConverter))]
        public string[] CommandLine { get; private set; } // can't be readonly because Converter requires it

        [JsonProperty("parameters", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public IReadOnlyDictionary<Name, Parameter> Parameters { get; private set; }

        /// <summary>
        /// Not required on input, and left out of the output when null.
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public override CompositeId Id { get; set; }

        public override Code Clone() => new Activity(this);
    }

    /// <summary>
    /// Allows for string or string[] serialization of activity command line.
    /// 
    /// By default we deserialize the string to an array with a single element. We serialize as an array.
    /// </summary>
    public class ActivityCommandLineConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A string token becomes a one-element array, so "run.exe -x" yields ["run.exe -x"]. An
        /// array token is read as string[]. Any other token, such as a number or an object, raises
        /// InputFormatterException naming the property by its JSON name, commandLine.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (existingValue != null)
                throw new NotImplementedException($"{nameof(ActivityCommandLineConverter)} does not yet know to populate existing object.");

            if (reader.TokenType == JsonToken.String)
            {
                // Not really flexible, but does the job and prevents verbosity
                return new[] { (string)reader.Value };
            }
            else if (reader.TokenType == JsonToken.StartArray)
            {
                return serializer.Deserialize<string[]>(reader);
            }

            throw new Microsoft.AspNetCore.Mvc.Formatters.InputFormatterException(
                $"{JsonSerializerHelper.GetJsonPropertyName(typeof(Activity), nameof(Activity.CommandLine))} only supports string and string[].");
        }

        /// <summary>
        /// Writes the string[] with the serializer's normal array handling, so a command line read
        /// from one string is written back as a one-element array.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
            writer.Flush();
        }
    }
}
