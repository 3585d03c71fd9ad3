using System;
using System.IO;
using System.Xml.Serialization;

namespace IS.Controls
{
    /// <summary>
    /// Static helpers that round-trip objects through XML text with XmlSerializer for a
    /// caller-supplied type.
    /// </summary>
    public class XmlSerializeHelper
    {
        /// <summary> 
        /// Deserialize an object (MUST be serialized as XML) as a string to an object. 
        /// </summary> 
        /// <param name="type">Target type. (Type)</param> 
        /// <param name="xml">XML string. (string)</param> 
        /// <returns>Target Type object. (object)</returns> 
        public static object Deserialize(System.Type type, string xml)
        {
            // Every failure, including malformed XML, a type mismatch or a null xml argument, is
            // swallowed and turned into a null result, so callers must treat null as "could not
            // read".
            try
            {
                using (var sr = new StringReader(xml))
                {
                    // A new serializer is built on every call, so repeated calls with the same
                    // type pay the construction cost each time.
                    XmlSerializer xmldes = new XmlSerializer(type);
                    return xmldes.Deserialize(sr);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary> 
        /// Serializes an object of the specified type into an XML string.
        /// </summary> 
        /// <param name="type">Target type. (Type)</param> 
        /// <param name="obj">The object (type of object.) to serialize (object). MUST BE A SERIALIZABLE TYPE! (Custom types must be marked with the Serializable attribute.)</param> 
        /// <returns>Serialized XML string. (string)</returns> 
        public static string Serializer(Type type, object obj)
        {
            // The stream and reader are disposed in the finally block, so they are released
            // whether serialization succeeds or throws.
            MemoryStream Stream = new MemoryStream();
            XmlSerializer xml = new XmlSerializer(type);
            StreamReader sr = null;
            try
            {
                xml.Serialize(Stream, obj);
                // Serialize leaves the position at the end of the written data, so it is rewound
                // to zero before reading; without this ReadToEnd would return an empty string.
                Stream.Position = 0;
                sr = new StreamReader(Stream);
                return sr.ReadToEnd();
            }
            catch (InvalidOperationException)
            {
                // Serialization errors, unlike deserialization errors, are passed on to the caller
                // unchanged.
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                }
                Stream.Dispose();
            }

        }
    }
}
