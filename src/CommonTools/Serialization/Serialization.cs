/*
 * JSON through .NET's DataContractJsonSerializer. Known types let a property of a base type hold
 * any of its subclasses (written with a "__type" hint). A block is a marker line followed by one
 * JSON value a line, as in a device's data and in the case and map files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CalibrationUtilityTool.CommonTools.Serialization
{
    public static class Serialization
    {
        public static object DeserializeJson(string json, Type type, IEnumerable<Type> knownTypes = null)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return new DataContractJsonSerializer(type, knownTypes).ReadObject(stream);
        }

        public static string SerializeJson(object value, Type type)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(type).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T ReadBlockLine<T>(IEnumerable<string> block, int index) => (T)DeserializeJson(block.ElementAt(index), typeof(T));

        public static void WriteBlock<TMeta, TData>(string fileName, string marker, TMeta meta, TData data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllLines(fileName, new[] { marker, SerializeJson(meta, typeof(TMeta)), SerializeJson(data, typeof(TData)) });
        }
    }
}
