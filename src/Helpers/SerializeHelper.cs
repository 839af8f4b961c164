/*
 * Deserializes an XML string into T with XmlSerializer and wraps any failure, including a null
 * string, in a generic Exception whose InnerException holds the cause.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Installer.Helpers
{
	public static class SerializeHelper
	{
        public static T DeserializeXml<T>(string value) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));

            T result;

            try
            {
                using (var reader = new StringReader(value))
                {
                    result = (T) serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                
                throw new Exception("Error deserialization XML", ex);
            }

            return result;
        }

    }
}
