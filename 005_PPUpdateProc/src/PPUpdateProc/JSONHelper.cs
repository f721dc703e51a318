/*
 * Converts objects to and from UTF-8 strings in JSON or XML form with the framework's data
 * contract serializers; the settings utility uses the XML pair to save and load OnlineUpdateData.
 * Serializing builds a serializer from the object's runtime type, writes into a memory stream and
 * decodes its bytes, and deserializing reverses this. The XML pair turns some serializer failures
 * into an empty string or a default value, while the JSON pair lets every exception propagate.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.ServiceModel;

namespace PPUpdateProc
{
    class JSONHelper
    {
        /// <summary>
        /// 对象序列化成json格式的字符串
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="obj">对象</param>
        /// <returns>json格式的字符串</returns>
        public static string SerializeToJson<T>(T obj)
        {
            // Uses the runtime type rather than T, so a derived object is written with its own
            // members; a null obj throws here.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            string szJson = "";

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                szJson = Encoding.UTF8.GetString(stream.ToArray());
            }

            return szJson;
        }

        /// <summary>
        /// 将json格式的字符串解析成指定类型的对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="json">JSON字符串</param>
        /// <returns>对象</returns>
        public static T DeserializeFromJson<T>(string json)
        {
            // An empty string gives default(T), which is null for reference types, while a null
            // json throws on Length.
            if (json.Length == 0)
            {
                return default(T);
            }

            // T needs a public parameterless constructor; this instance only supplies the type for
            // the serializer and is replaced by the deserialized result.
            T obj = Activator.CreateInstance<T>();
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                obj = (T)serializer.ReadObject(stream);
            }

            return obj;
        }

        /// <summary>
        /// 对象序列化成XML格式的字符串
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="obj">对象</param>
        /// <returns>XML格式的字符串</returns>
        public static string SerializeToXML<T>(T obj)
        {
            DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
            string szXML = "";

            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    serializer.WriteObject(stream, obj);

                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    // An empty string signals failure: SaveObject checks for it and skips writing.
                    return "";
                }
                catch (System.Runtime.Serialization.InvalidDataContractException)
                {
                    return "";
                }
                catch (QuotaExceededException)
                {
                    return "";
                }
               

                // The stream content is decoded as UTF-8, the encoding the data contract writer
                // uses by default.
                szXML = Encoding.UTF8.GetString(stream.ToArray());
            }

            return szXML;
        }

        /// <summary>
        /// 将XML格式的字符串解析成指定类型的对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="xmlString">XML字符串</param>
        /// <returns>对象</returns>
        public static T DeserializeFromXML<T>(string xmlString)
        {
            // As in the JSON reader, an empty input gives default(T) and no parse is attempted.
            if (xmlString.Length == 0)
            {
                return default(T);
            }
            T obj = Activator.CreateInstance<T>();
            DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
            {
                try
                {
                    obj = (T)serializer.ReadObject(stream);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    // Only SerializationException is mapped to default(T); other exceptions reach
                    // the caller.
                    return default(T);
                }
            }
            return obj;
        }
    }
}
