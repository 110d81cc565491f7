// Stand-in for the SimpleJSON library (old API: JSONNode, JSONArray, JSONClass, JSONData): own JSON parser and writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode
    {
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual void Add(JSONNode aItem) { Add("", aItem); }
        public virtual JSONNode Remove(int aIndex) { return null; }

        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
        public virtual IEnumerable<string> Keys { get { yield break; } }

        public override string ToString() { return ""; }

        public virtual int AsInt
        {
            get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual float AsFloat
        {
            get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
            // Formats with the invariant culture, and the getters parse with it too; SimpleJSON
            // uses the current culture in both directions, so a locale with a decimal comma gives
            // different text there.
            set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        public virtual double AsDouble
        {
            get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; }
            set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        public virtual bool AsBool
        {
            // When the text is neither true nor false, this falls back to a numeric test, so "yes"
            // reads as false; SimpleJSON instead returns true for any non-empty text.
            get { bool v; return bool.TryParse(Value, out v) ? v : AsDouble != 0.0; }
            set { Value = value ? "true" : "false"; }
        }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }
        public static implicit operator string(JSONNode d) { return (d == null) ? null : d.Value; }

        // A missing key (lazy node) equals null.
        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = IsMissing(a);
            bool bNull = IsMissing(b);
            if ((ReferenceEquals(a, null) && bNull) || (ReferenceEquals(b, null) && aNull))
                return true;
            return ReferenceEquals(a, b);
        }

        static bool IsMissing(object o)
        {
            return o is null || (o is JSONLazyCreator lazy && lazy.m_Node is null);
        }

        // What a container keeps for a written value: a C# null or a missing node becomes JSON null.
        internal static JSONNode Stored(JSONNode aNode)
        {
            if (aNode is JSONLazyCreator lazy)
                aNode = lazy.m_Node;
            return aNode ?? new JSONData(null);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length + 2);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// Empty text gives null; malformed JSON throws FormatException.
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            int i = 0;
            JSONNode node = ParseValue(aJSON, ref i);
            SkipSpace(aJSON, ref i);
            if (i < aJSON.Length)
                throw Error(aJSON, i, "unexpected text after the value");
            return node;
        }

        static FormatException Error(string s, int i, string what)
        {
            return new FormatException("JSON Parse: " + what + " at " + i);
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }

        static JSONNode ParseValue(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length)
                throw Error(s, i, "unexpected end");
            char c = s[i];
            if (c == '{')
            {
                JSONClass obj = new JSONClass();
                i++;
                SkipSpace(s, ref i);
                if (i < s.Length && s[i] == '}')
                {
                    i++;
                    return obj;
                }
                while (true)
                {
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != '"')
                        throw Error(s, i, "expected a key");
                    string key = ParseString(s, ref i);
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != ':')
                        throw Error(s, i, "expected ':'");
                    i++;
                    obj.Add(key, ParseValue(s, ref i));
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    if (i < s.Length && s[i] == '}')
                    {
                        i++;
                        return obj;
                    }
                    throw Error(s, i, "expected ',' or '}'");
                }
            }
            if (c == '[')
            {
                JSONArray arr = new JSONArray();
                i++;
                SkipSpace(s, ref i);
                if (i < s.Length && s[i] == ']')
                {
                    i++;
                    return arr;
                }
                while (true)
                {
                    arr.Add(ParseValue(s, ref i));
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    if (i < s.Length && s[i] == ']')
                    {
                        i++;
                        return arr;
                    }
                    throw Error(s, i, "expected ',' or ']'");
                }
            }
            if (c == '"')
                return new JSONData(ParseString(s, ref i));

            // number, true, false, null: kept as text, written back unquoted
            int start = i;
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
                i++;
            string token = s.Substring(start, i - start);
            double d;
            if (token == "true" || token == "false" || token == "null"
                || (token.Length > 0 && (char.IsDigit(token[0]) || token[0] == '-')
                    && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)))
                return new JSONData(token, true);
            // An unknown bare token throws here; SimpleJSON's parser keeps an unquoted token as a
            // string value.
            throw Error(s, start, "unexpected '" + (token.Length > 0 ? token : c.ToString()) + "'");
        }

        static string ParseString(string s, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            i++;
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (i >= s.Length)
                    break;
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length)
                            throw Error(s, i, "bad \\u escape");
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
            throw Error(s, i, "unterminated string");
        }
    }

    public class JSONArray : JSONNode
    {
        private List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this);
                return m_List[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                    m_List.Add(Stored(value));
                else
                    m_List[aIndex] = Stored(value);
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(Stored(value)); }
        }

        public override int Count { get { return m_List.Count; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(Stored(aItem));
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count)
                return null;
            JSONNode tmp = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return tmp;
        }

        public override IEnumerable<JSONNode> Childs { get { return m_List.ToArray(); } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                sb.Append(m_List[i].ToString());
            }
            return sb.Append(']').ToString();
        }
    }

    public class JSONClass : JSONNode
    {
        private List<string> m_Keys = new List<string>();
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                if (m_Dict.TryGetValue(aKey, out node))
                    return node;
                return new JSONLazyCreator(this, aKey);
            }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Keys.Count)
                    return null;
                return m_Dict[m_Keys[aIndex]];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_Keys.Count)
                    return;
                m_Dict[m_Keys[aIndex]] = Stored(value);
            }
        }

        public override int Count { get { return m_Keys.Count; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey))
                aKey = Guid.NewGuid().ToString();
            if (!m_Dict.ContainsKey(aKey))
                m_Keys.Add(aKey);
            m_Dict[aKey] = Stored(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Keys.Count)
                return null;
            string key = m_Keys[aIndex];
            JSONNode tmp = m_Dict[key];
            m_Keys.RemoveAt(aIndex);
            m_Dict.Remove(key);
            return tmp;
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                JSONNode[] nodes = new JSONNode[m_Keys.Count];
                for (int i = 0; i < nodes.Length; i++)
                    nodes[i] = m_Dict[m_Keys[i]];
                return nodes;
            }
        }

        public override IEnumerable<string> Keys { get { return m_Keys.ToArray(); } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                sb.Append('"').Append(Escape(m_Keys[i])).Append("\":").Append(m_Dict[m_Keys[i]].ToString());
            }
            return sb.Append('}').ToString();
        }
    }

    public class JSONData : JSONNode
    {
        private string m_Data;
        private bool m_Raw;     // number, true, false or null: written unquoted

        public JSONData(string aData)
        {
            m_Data = aData ?? "null";
            m_Raw = aData == null;
        }

        internal JSONData(string aData, bool aRaw)
        {
            m_Data = aData;
            m_Raw = aRaw;
        }

        public JSONData(int aData) { AsInt = aData; }
        public JSONData(float aData) { AsFloat = aData; }
        public JSONData(double aData) { AsDouble = aData; }
        public JSONData(bool aData) { AsBool = aData; }

        public override string Value
        {
            get { return m_Data; }
            set
            {
                m_Data = value ?? "null";
                m_Raw = value == null;
            }
        }

        public override int AsInt
        {
            get { return base.AsInt; }
            set { SetRaw(value.ToString(CultureInfo.InvariantCulture)); }
        }

        public override float AsFloat
        {
            get { return base.AsFloat; }
            set { SetRaw(value.ToString("R", CultureInfo.InvariantCulture)); }
        }

        public override double AsDouble
        {
            get { return base.AsDouble; }
            set { SetRaw(value.ToString("R", CultureInfo.InvariantCulture)); }
        }

        public override bool AsBool
        {
            get { return base.AsBool; }
            set { SetRaw(value ? "true" : "false"); }
        }

        private void SetRaw(string s)
        {
            m_Data = s;
            // NaN and infinities are no JSON numbers: keep them quoted
            m_Raw = s.Length > 0 && (char.IsDigit(s[s.Length - 1]) || s == "true" || s == "false");
        }

        public override string ToString()
        {
            // Numbers, true, false and null are written unquoted here; SimpleJSON's JSONData
            // always writes its value in quotes, so 5 comes back as "5" there.
            return m_Raw ? m_Data : "\"" + Escape(m_Data) + "\"";
        }
    }

    // What a missing key or index gives: equals null, and on the first write puts itself into its parent.
    internal class JSONLazyCreator : JSONNode
    {
        private JSONNode m_Parent;
        private string m_Key;
        internal JSONNode m_Node;   // the node made by the first write; later calls go to it

        public JSONLazyCreator(JSONNode aParent, string aKey = null)
        {
            m_Parent = aParent;
            m_Key = aKey;
        }

        private JSONNode Make(JSONNode aNode)
        {
            if (m_Key == null)
                m_Parent.Add(aNode);
            else
                m_Parent.Add(m_Key, aNode);
            return m_Node = aNode;
        }

        private JSONNode Node(bool aArray)
        {
            return m_Node ?? Make(aArray ? (JSONNode)new JSONArray() : new JSONClass());
        }

        private JSONNode Data
        {
            get { return m_Node ?? Make(new JSONData("")); }
        }

        public override JSONNode this[int aIndex]
        {
            get { return m_Node is object ? m_Node[aIndex] : new JSONLazyCreator(this); }
            set { Node(true)[aIndex] = value; }
        }

        public override JSONNode this[string aKey]
        {
            get { return m_Node is object ? m_Node[aKey] : new JSONLazyCreator(this, aKey); }
            set { Node(false)[aKey] = value; }
        }

        public override void Add(JSONNode aItem) { Node(true).Add(aItem); }
        public override void Add(string aKey, JSONNode aItem) { Node(false).Add(aKey, aItem); }
        public override JSONNode Remove(int aIndex) { return m_Node is object ? m_Node.Remove(aIndex) : null; }
        public override int Count { get { return m_Node is object ? m_Node.Count : 0; } }
        public override IEnumerable<JSONNode> Childs { get { return m_Node is object ? m_Node.Childs : new JSONNode[0]; } }
        public override IEnumerable<string> Keys { get { return m_Node is object ? m_Node.Keys : new string[0]; } }
        public override JSONArray AsArray { get { return m_Node as JSONArray; } }
        public override string ToString() { return m_Node is object ? m_Node.ToString() : ""; }

        public override string Value
        {
            get { return m_Node is object ? m_Node.Value : ""; }
            set { Data.Value = value; }
        }

        /// <summary>
        /// Reading a missing node gives 0, 0.0 or false without adding anything to the parent;
        /// SimpleJSON's lazy creator writes a default value into its parent when one of these is
        /// read.
        /// </summary>
        public override int AsInt { get { return m_Node is object ? m_Node.AsInt : 0; } set { Data.AsInt = value; } }
        public override float AsFloat { get { return m_Node is object ? m_Node.AsFloat : 0f; } set { Data.AsFloat = value; } }
        public override double AsDouble { get { return m_Node is object ? m_Node.AsDouble : 0.0; } set { Data.AsDouble = value; } }
        public override bool AsBool { get { return m_Node is object && m_Node.AsBool; } set { Data.AsBool = value; } }
    }
}
