namespace Installer.Helpers
{
    public static class EncodingHelper
    {
        /// <summary>
        /// Replaces the item with the one read from the XML; an empty string leaves the item as it is.
        /// </summary>
        public static void FromXmlString<T>(ref T item, string xml) where T : class
        {
            if (!string.IsNullOrEmpty(xml))
            {
                item = SerializeHelper.DeserializeXml<T>(xml);
            }
        }
    }
}
