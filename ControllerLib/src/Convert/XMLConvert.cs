/*
 * Deep-copies an object by XML-serializing it into a memory stream and reading it back; a null
 * input returns default(T) before any serializer is built.
 */
using System.IO;
using System.Xml.Serialization;

namespace ControllerLib.Business.Convert
{
    /// <summary>
    /// XML 序列化往返复制（公共无参构造、公共可读写属性）
    /// </summary>
    public static class XMLConvert
    {
        public static T DeepCopy<T>(T obj)
        {
            if (obj == null) return default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, obj);
                // Rewind so Deserialize reads from the start of what was just written.
                ms.Position = 0;
                return (T)serializer.Deserialize(ms);
            }
        }
    }
}
