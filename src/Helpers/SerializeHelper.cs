using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Installer.Helpers
{
	public static class SerializeHelper
	{
        public static T DeserializeXml<T>(string value) where T : class
        {
            var serializer = new XmlSerializer(typeof(T));

            T result;

            var bytes = Encoding.BigEndianUnicode.GetBytes(value);
            try
            {
                using (var stream = new MemoryStream(bytes))
                {
                    result = (T) serializer.Deserialize(stream);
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
