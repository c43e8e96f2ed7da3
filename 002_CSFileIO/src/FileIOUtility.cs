using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Globalization;

namespace CSFileIO
{
	public class FileIOUtility
	{
		public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
		{
			using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
			{
				var binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(stream, objectToWrite);
			}
		}

		public static T ReadFromBinaryFile<T>(string filePath)
		{
            T result;

            result = default(T);
            FileStream fs = new FileStream(filePath, FileMode.Open);
            try
            {
                var binaryFormatter = new BinaryFormatter();
                result = (T)binaryFormatter.Deserialize(fs);
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                Console.WriteLine("Failed to deserialize. Reason: " + ex.Message);
            }
            catch (InvalidCastException) { }
            catch (ArgumentException) { }
            finally { fs.Close();
                fs = null;
            }
            return result;
		}

        public static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly ayResult = Assembly.GetExecutingAssembly();
            AssemblyName ayName = new AssemblyName(args.Name);
            string sResource = ayName.Name + ".dll";
            if (ayName.CultureInfo != null && !ayName.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                sResource = string.Format("{0}\\{1}", ayName.CultureInfo, sResource);
            }
            using (Stream ayStream = ayResult.GetManifestResourceStream(sResource))
            {
                if (ayStream == null) return null;
                byte[] arrData = new byte[ayStream.Length];
                ayStream.Read(arrData, 0, arrData.Length);
                return Assembly.Load(arrData);
            }
        }

        public static T DeepCopy<T>(T other)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, other);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
	}

}
