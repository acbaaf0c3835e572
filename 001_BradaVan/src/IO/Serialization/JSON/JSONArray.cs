/*
 * Adapts a System.Text.Json JsonArray to the SArray interface, converting elements with
 * JSONSerializer on the way in and wrapping nodes on the way out. An array with the default type
 * is stored bare. Any other type puts it inside a JsonObject that carries the type name, the
 * element kind "Array" and the items, e.g. {"__Type": "Foo", "__ElemType": "Array", "__Items":
 * [...]}. Unwrap returns whichever of the two is the outer node. Type switches between the forms
 * while the same JsonArray stays in use.
 */
using BradaVan.Collections;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;

namespace BradaVan.IO.Serialization.JSON
{
    public class JSONArray : SArray, IWrapped<JsonNode>
    {
        /// <summary>
        /// The item list, kept for the object's lifetime; it is the same node the wrapper holds
        /// under the Items key.
        /// </summary>
        private readonly JsonArray array;
        /// <summary>
        /// Wrapper object, null while the type is the default.
        /// </summary>
        private JsonObject? obj;

        public override string? Type
        {
            // Reads the Type key of the wrapper; a bare array, or a wrapper lacking that key,
            // reports DefaultType.
            get => obj?[JSONMeta.Type]?.AsValue().ToString() ?? DefaultType;
            set
            {
                if (value != null)
                {
                    if (value == DefaultType)
                    {
                        // Setting DefaultType drops the wrapper, so Unwrap returns the bare array
                        // again, free to join a new wrapper.
                        obj?.Remove(JSONMeta.Items);
                        obj = null;
                        return;
                    }
                    // On the first non-default type the wrapper is built around the existing
                    // array, so items added earlier stay in place.
                    if (obj == null)
                    {
                        obj = new JsonObject();
                        obj[JSONMeta.ElemType] = "Array";
                        obj[JSONMeta.Items] = array;
                    }
                    obj[JSONMeta.Type] = value;
                }
                else
                    throw new ArgumentException("Null types are not supported");
            }
        }
        public override int Count => array.Count;

        public JSONArray(string? type = DefaultType)
        {
            array = new JsonArray();
            if (type != DefaultType)
            {
                obj = new JsonObject();
                obj[JSONMeta.Type] = type;
                obj[JSONMeta.ElemType] = "Array";
                obj[JSONMeta.Items] = array;
            }
        }

        internal JSONArray(JsonArray array)
        {
            this.array = array;
            obj = null;
        }

        internal JSONArray(JsonObject obj)
        {
            // The items must sit under the Items meta-key; the wrapper is kept as given, including
            // its Type entry.
            array = obj[JSONMeta.Items]?.AsArray() ?? throw new ArgumentException("The provided JSON Object doesn't have an \"Items\" meta-attribute");
            this.obj = obj;
        }

        public JSONArray(SArray array)
        {
            this.array = new JsonArray();
            if (array.Type is string type && type != DefaultType)
            {
                obj = new JsonObject();
                obj[JSONMeta.Type] = type;
                obj[JSONMeta.ElemType] = "Array";
                obj[JSONMeta.Items] = this.array;
            }
            // Each element is converted with this array passed as its parent.
            foreach (var elem in array)
                this.array.Add(JSONSerializer.CreateJSON(elem, this));
        }

        public override int IndexOf(SElement item) => array.IndexOf(JSONSerializer.ToJSON(item));

        public override void Insert(int index, SElement item) => array.Insert(index, JSONSerializer.CreateJSON(item, this));
        public override void RemoveAt(int index) => array.RemoveAt(index);

        public override SElement this[int index]
        {
            // A null item in the JsonArray cannot be wrapped, so it throws instead of yielding a
            // null element.
            get => JSONSerializer.WrapJSON(array[index] ?? throw new JSONSerializationException("Invalid JSON array"));
            set => array[index] = JSONSerializer.CreateJSON(value, this);
        }

        public override void Add(SElement item) => array.Add(JSONSerializer.CreateJSON(item, this));

        public override bool Contains(SElement item) => array.Contains(JSONSerializer.ToJSON(item));

        /// <summary>
        /// Null nodes are skipped without advancing the target index, so fewer entries than Count
        /// may be written; the target needs room from arrayIndex onward.
        /// </summary>
        public override void CopyTo(SElement[] array, int arrayIndex)
        {
            int index = arrayIndex;
            foreach (var node in this.array)
            {
                if (node != null)
                {
                    array[index] = JSONSerializer.WrapJSON(node);
                    index++;
                }
            }
        }
        public override bool Remove(SElement item) => array.Remove(JSONSerializer.ToJSON(item));

        public override IEnumerator<SElement> GetEnumerator() => array.Select(j => JSONSerializer.WrapJSON(j ?? throw new JSONSerializationException("Invalid JSON array item"))).GetEnumerator();
        public JsonNode Unwrap() => (JsonNode?)obj ?? array;

        public override string ToString() => ToJSONString();
    }
}
