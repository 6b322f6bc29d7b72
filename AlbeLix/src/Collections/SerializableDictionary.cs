/*
 * Lets XmlSerializer read and write a dictionary through IXmlSerializable, using its own element
 * layout. WriteXml emits each entry as an item element holding key and value elements, each
 * serialized by a per-type XmlSerializer, and ReadXml walks that layout back into the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace AlbeLix.Collections
{
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey,TValue>
        : Dictionary<TKey,TValue>, IXmlSerializable
    {
        #region Constructors
        public SerializableDictionary()
            : base()
        {}

        public SerializableDictionary(IDictionary<TKey,TValue> dictionary)
            : base(dictionary)
        {}
        #endregion

        #region Public methods
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Captured before Read moves off the wrapper element, since a self-closing wrapper has
            // no end tag to consume and the method must return right after stepping past it.
            var wasEmpty = reader.IsEmptyElement;

            reader.Read();

            if (wasEmpty)
                return;

            // Each pass consumes one item; the loop stops at the wrapper's end tag, which the
            // final ReadEndElement consumes.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");

                // Content the value serializer does not recognize is skipped, and that pair is not
                // added.
                if (valueSerializer.CanDeserialize(reader))
                {
                    TValue value = (TValue)valueSerializer.Deserialize(reader);
                    // Add throws on a key already present, so a repeated key in the input ends the
                    // read.
                    Add(key, value);
                } else
                {
                    reader.Skip();
                }

                reader.ReadEndElement();
                reader.ReadEndElement();

                // Skips whitespace between items so the loop test sees the next item or the
                // wrapper's end tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
