/*
 * Serializes objects to XML with XmlSerializer and reads them back. The serializer is always built
 * from the static type T, not from the runtime type of the object. Reading never throws: any
 * failure is logged and default(T) is returned.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace EVVOTIA.V5.Shared.Configuration.Helper
{
    public static class XMLhelper
    {
        static readonly ILog Log = LogManager.GetLogger("EVVOTIA.V5.Shared.Configuration.Helper.XMLhelper");

        /// <summary>
        /// Converts whatever to XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToXmlString<T>(this T input)
        {
            // A StringWriter reports UTF-16 encoding, so the XML declaration in the result names
            // utf-16 whatever encoding the text is later saved in.
            using (StringWriter writeXmlToMe = new StringWriter())
            {
                ToXml(input, writeXmlToMe);
                return writeXmlToMe.ToString();
            }
        }

        /// <summary>
        /// A derived object passed through a base-typed T is serialized against T's serializer,
        /// which XmlSerializer rejects unless that type is known to it.
        /// </summary>
        public static void ToXml<T>(this T objectToSerialize, StringWriter writer)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(writer, objectToSerialize);
        }

        public static void ToXml<T>(this T objectToSerialize, Stream stream)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(stream, objectToSerialize);
        }

        /// <summary>
        /// Converts XML to a type
        /// </summary>
        /// <typeparam name="T">Must be serializable and have a default constructor</typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T FromXml<T>(string xml)
        {
            T returnedXmlClass = default(T);

            try
            {
                // A null xml string throws here, and the outer catch handles it.
                using (TextReader reader = new StringReader(xml))
                {
                    try
                    {
                        // InvalidOperationException is what XmlSerializer raises for malformed or
                        // mismatched XML; it is logged here and the default value stays.
                        returnedXmlClass = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                    }
                    catch (InvalidOperationException e) // String passed is not XML, simply return defaultXmlClass
                    {
                        Log.Error("String passed is not XML, simply return defaultXmlClass", e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to deserialize string", e);
            }

            // For reference types this is null on any failure, so callers must check it.
            return returnedXmlClass;
        }

    }
}
