// Stand-in for the game's servers: reads the run's JSON script (answers, events, web bodies) and typed values.
//
// Script format (all parts optional; keys starting with "_" are comments):
// {
//   "photon": "127.0.0.1:5055",                  where the peer connects (default 127.0.0.1:5055)
//   "web": "http://127.0.0.1:8089",              the web API (GameSettings.ApiServer); null for none
//   "webBodies": {
//     "/path": { "status": 200, "body": <string or any JSON value>, "contentType": "application/json" },
//     "/path?query=1": { ... }                   a key with a query matches that exact path+query first
//     "/other": <JSON value without "body">      shorthand: that value is the body, status 200
//   },
//   "operations": {
//     "<OperationCode member or number>": Answer,
//     "OperationEvent:<OperationEventCode member or number>": Answer    (chosen by the sub code at key 255)
//   },                                           an Answer may be a list [Answer, ...]: taken in order, the last repeating
//   "events": { "<name>": [ Event, ... ] }       pushed by name: PushScripted(name), or the start's `push NAME`
// }
// Answer = { "returnCode": <int, or a ReturnCode/ErrorCodes member name>, "debugMessage": "...",
//            "parameters": { "<key>": TypedValue, ... }, "events": [ Event, ... ],
//            "respond": false   (optional: send only the events, no OperationResponse) }
// Event  = { "code": "<EventCode member or number>", "parameters": { ... } }
//        | { "subCode": "<SubEventCode member or number>", "parameters": { ... } }
//          (a sub event goes out as EventCode.EntityEvent with the sub code at key 255)
// Parameter keys are numbers 0-255 or ParameterCode member names.
// TypedValue (the client reads values typed, so they carry their type):
//   {"byte":1} {"short":1} {"int":1} {"long":1} {"bool":true} {"float":1.5} {"double":1.5} {"string":"x"}
//   "x" (a string) | true/false (a bool) | null
//   {"ObjectId":"24 hex chars"}
//   {"byte[]":[1,2]} (or a base64 string) {"int[]":[..]} {"string[]":[..]} {"short[]":[..]} ... {"X[]":[..]} for any X below
//   {"object[]":[TypedValue, ...]} or a plain JSON array of TypedValues
//   {"dict":{"1":TypedValue}}                     a Dictionary<byte, object>; {"dict[]":[{...}, ...]}
//   {"dict<K,V>":{"key":value}}                   a Dictionary<K, V> of the types above, e.g. {"dict<byte,byte>":{"0":2}}
//   {"<EnumTypeName>":"Member"}                   a game enum, sent as its underlying integral value
//   {"<TypeName>": {JSON object}}                 a custom type registered with PhotonPeer.RegisterType,
//                                                 built with Newtonsoft (ObjectId fields as hex strings)
// Codes and enums are found in the game's assemblies by name at run time. Values are built when an
// answer is sent (custom types are registered by the game only once it runs); the load checks codes,
// keys and every type that is already known.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class GameServerStandIn
    {
        private readonly Dictionary<string, JToken> scriptedEvents = new Dictionary<string, JToken>();

        private static readonly JsonSerializer customSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new ObjectIdJsonConverter() }
        });

        /// <summary>Builds a server (not started yet) from a JSON script; see the format at the top of this file.</summary>
        public static GameServerStandIn LoadScript(string json)
        {
            var root = JObject.Parse(json);
            var photon = root.TryGetValue("photon", out var photonToken) ? (string)photonToken : "127.0.0.1:5055";
            var web = root.TryGetValue("web", out var webToken) ? (string)webToken : "http://127.0.0.1:8089";
            var server = new GameServerStandIn(photon, web);
            server.ApplyScript(root);
            return server;
        }

        /// <summary>Adds the webBodies, operations and events of a script (the addresses are ignored).</summary>
        public void ApplyScript(string json)
        {
            ApplyScript(JObject.Parse(json));
        }

        private void ApplyScript(JObject root)
        {
            foreach (var property in root.Properties())
            {
                switch (property.Name)
                {
                    case "photon":
                    case "web":
                        break;
                    case "webBodies":
                        foreach (var entry in RequireObject(property.Value, "webBodies").Properties())
                        {
                            ApplyWebBody(entry.Name, entry.Value);
                        }
                        break;
                    case "operations":
                        foreach (var entry in RequireObject(property.Value, "operations").Properties())
                        {
                            ApplyOperation(entry.Name, EventList(entry.Value).Select(item => RequireObject(item, entry.Name)).ToList());
                        }
                        break;
                    case "events":
                        foreach (var entry in RequireObject(property.Value, "events").Properties())
                        {
                            foreach (var item in EventList(entry.Value))
                            {
                                BuildEvent(item, true);
                            }
                            lock (sync)
                            {
                                scriptedEvents[entry.Name] = entry.Value;
                            }
                        }
                        break;
                    default:
                        if (!property.Name.StartsWith("_", StringComparison.Ordinal))
                        {
                            throw new ArgumentException("server script: unknown key '" + property.Name + "'");
                        }
                        break;
                }
            }
        }

        private void ApplyWebBody(string path, JToken value)
        {
            var status = 200;
            var contentType = "application/json";
            var body = value;
            if (value is JObject entry && entry.ContainsKey("body"))
            {
                body = entry["body"];
                status = entry.Value<int?>("status") ?? 200;
                contentType = entry.Value<string>("contentType") ?? contentType;
            }

            Web(path, body.Type == JTokenType.String ? (string)body : body.ToString(Formatting.None), status, contentType);
        }

        private void ApplyOperation(string key, List<JObject> answers)
        {
            if (answers.Count == 0)
            {
                throw new ArgumentException(key + ": an empty list of answers");
            }
            answers.ForEach(answer => BuildAnswer(answer, true));
            var next = 0;
            Func<SentOperation, Answer> handler = _ => BuildAnswer(answers[Math.Min(next++, answers.Count - 1)], false);
            const string prefix = "OperationEvent:";
            if (key.StartsWith(prefix, StringComparison.Ordinal))
            {
                var subCode = Convert.ToInt16(GameCodes.Value(key.Substring(prefix.Length), "OperationEventCode"), CultureInfo.InvariantCulture);
                OnOperationEvent(subCode, handler);
            }
            else
            {
                var code = Convert.ToByte(GameCodes.Value(key, "OperationCode"), CultureInfo.InvariantCulture);
                OnOperation(code, handler);
            }
        }

        /// <summary>Pushes the events the script lists under this name. False if one was not delivered.</summary>
        public bool PushScripted(string name)
        {
            JToken events;
            lock (sync)
            {
                if (!scriptedEvents.TryGetValue(name, out events))
                {
                    throw new ArgumentException("no scripted events named '" + name + "'");
                }
            }

            var delivered = true;
            foreach (var item in EventList(events))
            {
                delivered &= Push(BuildEvent(item, false));
            }
            return delivered;
        }

        /// <summary>
        /// Pushes an event named by code: a number, an EventCode member, or a SubEventCode member
        /// (sent as EventCode.EntityEvent with the sub code at key 255); "EventCode.X" or
        /// "SubEventCode.X" picks the enum explicitly. The parameters are a JSON object of
        /// TypedValues by key. With no parameters and a name the script lists under "events", those
        /// events are pushed. False when no client took the event.
        /// </summary>
        public bool Push(string code, string parametersJson)
        {
            code = code.Trim();
            var noParameters = string.IsNullOrWhiteSpace(parametersJson);
            bool scripted;
            lock (sync)
            {
                scripted = noParameters && scriptedEvents.ContainsKey(code);
            }
            if (scripted)
            {
                return PushScripted(code);
            }

            var parameters = noParameters ? new Dictionary<byte, object>() : ParseParameters(parametersJson);
            object value;
            if (byte.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                return Push(new ServerEvent(number, parameters));
            }
            if (code.StartsWith("SubEventCode.", StringComparison.Ordinal))
            {
                return Push(ServerEvent.Sub(GameCodes.Value(code.Substring("SubEventCode.".Length), "SubEventCode"), parameters));
            }
            if (code.StartsWith("EventCode.", StringComparison.Ordinal))
            {
                code = code.Substring("EventCode.".Length);
            }
            else if (!GameCodes.TryValue("EventCode", code, out _) && GameCodes.TryValue("SubEventCode", code, out value))
            {
                return Push(ServerEvent.Sub(value, parameters));
            }

            if (GameCodes.TryValue("EventCode", code, out value))
            {
                return Push(new ServerEvent(Convert.ToByte(value, CultureInfo.InvariantCulture), parameters));
            }
            throw new ArgumentException("'" + code + "' is neither an EventCode nor a SubEventCode member");
        }

        /// <summary>Parses a JSON object of TypedValues by key into a parameter table.</summary>
        public static Dictionary<byte, object> ParseParameters(string json)
        {
            return ToParameters(RequireObject(JToken.Parse(json), "parameters"), false);
        }

        /// <summary>Parses one TypedValue (see the format at the top of this file).</summary>
        public static object ParseValue(string json)
        {
            return ToValue(JToken.Parse(json), false);
        }

        // ---- building ----

        private static Answer BuildAnswer(JObject json, bool check)
        {
            var answer = new Answer();
            foreach (var property in json.Properties())
            {
                switch (property.Name)
                {
                    case "returnCode":
                        answer.ReturnCode = property.Value.Type == JTokenType.Integer
                            ? (short)property.Value
                            : Convert.ToInt16(GameCodes.Value((string)property.Value, "ReturnCode", "ErrorCodes", "ErrorCode"), CultureInfo.InvariantCulture);
                        break;
                    case "debugMessage":
                        answer.DebugMessage = (string)property.Value;
                        break;
                    case "parameters":
                        answer.Parameters = ToParameters(RequireObject(property.Value, "parameters"), check);
                        break;
                    case "events":
                        answer.Events = EventList(property.Value).Select(item => BuildEvent(item, check)).ToList();
                        break;
                    case "respond":
                        answer.Respond = (bool)property.Value;
                        break;
                    default:
                        if (!property.Name.StartsWith("_", StringComparison.Ordinal))
                        {
                            throw new ArgumentException("answer: unknown key '" + property.Name + "'");
                        }
                        break;
                }
            }
            return answer;
        }

        private static IEnumerable<JToken> EventList(JToken token)
        {
            return token is JArray array ? (IEnumerable<JToken>)array : new[] { token };
        }

        private static ServerEvent BuildEvent(JToken token, bool check)
        {
            var json = RequireObject(token, "event");
            var parameters = json.TryGetValue("parameters", out var p) ? ToParameters(RequireObject(p, "parameters"), check) : new Dictionary<byte, object>();
            if (json.TryGetValue("subCode", out var sub))
            {
                return ServerEvent.Sub(GameCodes.Value(sub.ToString(), "SubEventCode"), parameters);
            }
            if (json.TryGetValue("code", out var code))
            {
                return new ServerEvent(Convert.ToByte(GameCodes.Value(code.ToString(), "EventCode"), CultureInfo.InvariantCulture), parameters);
            }
            throw new ArgumentException("event without \"code\" or \"subCode\": " + json.ToString(Formatting.None));
        }

        private static Dictionary<byte, object> ToParameters(JObject json, bool check)
        {
            var parameters = new Dictionary<byte, object>();
            foreach (var property in json.Properties())
            {
                parameters[ParameterKey(property.Name)] = ToValue(property.Value, check);
            }
            return parameters;
        }

        private static byte ParameterKey(string name)
        {
            if (byte.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out var key))
            {
                return key;
            }
            if (GameCodes.TryValue("ParameterCode", name, out var value))
            {
                return Convert.ToByte(value, CultureInfo.InvariantCulture);
            }
            throw new ArgumentException("parameter key '" + name + "' is neither 0-255 nor a ParameterCode member");
        }

        /// <summary>
        /// Builds a TypedValue. With check set (while loading), a type name not known yet (a custom
        /// type the game registers later) gives null instead of an error.
        /// </summary>
        private static object ToValue(JToken token, bool check)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.String:
                    return (string)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Array:
                    return token.Select(item => ToValue(item, check)).ToArray();
                case JTokenType.Object:
                    var json = (JObject)token;
                    if (json.Count != 1)
                    {
                        throw new ArgumentException("a typed value is an object with one key naming its type: " + json.ToString(Formatting.None));
                    }
                    var property = json.Properties().First();
                    return Typed(property.Name, property.Value, check);
                default:
                    throw new ArgumentException("the value " + token.ToString(Formatting.None) + " needs its type, e.g. {\"int\": " + token.ToString(Formatting.None) + "}");
            }
        }

        private static object Typed(string typeName, JToken value, bool check)
        {
            if (typeName.EndsWith("[]", StringComparison.Ordinal))
            {
                var elementName = typeName.Substring(0, typeName.Length - 2);
                if (elementName == "byte" && value.Type == JTokenType.String)
                {
                    return Convert.FromBase64String((string)value);
                }
                if (value.Type != JTokenType.Array)
                {
                    throw new ArgumentException(typeName + " needs a JSON array: " + value.ToString(Formatting.None));
                }

                var elementType = ClrType(elementName);
                if (elementType == null)
                {
                    return check ? null : throw new ArgumentException("unknown type '" + elementName + "'");
                }
                var items = (JArray)value;
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(elementName == "object" ? ToValue(items[i], check) : Typed(elementName, items[i], check), i);
                }
                return array;
            }

            if (typeName.StartsWith("dict<", StringComparison.Ordinal) && typeName.EndsWith(">", StringComparison.Ordinal))
            {
                var names = typeName.Substring(5, typeName.Length - 6).Split(',').Select(p => p.Trim()).ToArray();
                var keyType = ClrType(names[0]);
                var valueType = ClrType(names[1]);
                if (keyType == null || valueType == null)
                {
                    return check ? null : throw new ArgumentException("unknown type in '" + typeName + "'");
                }
                var map = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType));
                foreach (var pair in RequireObject(value, typeName).Properties())
                {
                    map.Add(Typed(names[0], new JValue(pair.Name), check), Typed(names[1], pair.Value, check));
                }
                return map;
            }

            switch (typeName)
            {
                case "byte": return value.ToObject<byte>();
                case "short": return value.ToObject<short>();
                case "int": return value.ToObject<int>();
                case "long": return value.ToObject<long>();
                case "bool": return value.ToObject<bool>();
                case "float": return value.ToObject<float>();
                case "double": return value.ToObject<double>();
                case "string": return value.Type == JTokenType.Null ? null : (string)value;
                case "object": return ToValue(value, check);
                case "ObjectId": return ObjectId.Parse((string)value);
                case "dict": return ToParameters(RequireObject(value, "dict"), check);
            }

            if (PhotonWire.TryGetRegisteredType(typeName, out var customType))
            {
                return value.ToObject(customType, customSerializer);
            }

            var enumType = GameCodes.FindType(typeName);
            if (enumType != null && enumType.IsEnum)
            {
                if (GameCodes.TryValue(typeName, value.ToString(), out var enumValue))
                {
                    return enumValue;
                }
                throw new ArgumentException("'" + value + "' is not a member of " + enumType.FullName);
            }

            if (check)
            {
                return null;
            }
            throw new ArgumentException("unknown type '" + typeName + "' (not a value type name, a registered custom type or a game enum)");
        }

        private static Type ClrType(string name)
        {
            if (name.EndsWith("[]", StringComparison.Ordinal))
            {
                return ClrType(name.Substring(0, name.Length - 2))?.MakeArrayType();
            }

            switch (name)
            {
                case "byte": return typeof(byte);
                case "short": return typeof(short);
                case "int": return typeof(int);
                case "long": return typeof(long);
                case "bool": return typeof(bool);
                case "float": return typeof(float);
                case "double": return typeof(double);
                case "string": return typeof(string);
                case "object": return typeof(object);
                case "ObjectId": return typeof(ObjectId);
                case "dict": return typeof(Dictionary<byte, object>);
            }

            if (PhotonWire.TryGetRegisteredType(name, out var customType))
            {
                return customType;
            }

            var enumType = GameCodes.FindType(name);
            return enumType != null && enumType.IsEnum ? Enum.GetUnderlyingType(enumType) : null;
        }

        private static JObject RequireObject(JToken token, string what)
        {
            return token as JObject ?? throw new ArgumentException(what + " must be a JSON object: " + token.ToString(Formatting.None));
        }

        /// <summary>Reads and writes MongoDB ObjectIds as their 24-hex-digit strings.</summary>
        private sealed class ObjectIdJsonConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ObjectId) || objectType == typeof(ObjectId?);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return objectType == typeof(ObjectId) ? ObjectId.Empty : (object)null;
                }
                return ObjectId.Parse((string)reader.Value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }
    }
}
