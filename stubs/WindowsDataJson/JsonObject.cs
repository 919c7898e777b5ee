// Stand-in for the Windows Runtime's Windows.Data.Json, which needs Windows: the members the
// registration code calls, handing on to Newtonsoft.Json. A value's ToString is its JSON text,
// so a string keeps its quotes.
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public sealed class JsonValue
    {
        private readonly JToken _token;

        internal JsonValue(JToken token)
        {
            _token = token;
        }

        public override string ToString()
        {
            return _token.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    public sealed class JsonObject
    {
        private readonly JObject _object;

        private JsonObject(JObject jsonObject)
        {
            _object = jsonObject;
        }

        public static JsonObject Parse(string input)
        {
            return new JsonObject(JObject.Parse(input));
        }

        /// <summary>The named value, or null when the object has none.</summary>
        public JsonValue this[string key]
        {
            get
            {
                JToken token = _object[key];
                return token == null ? null : new JsonValue(token);
            }
        }

        public override string ToString()
        {
            return _object.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
