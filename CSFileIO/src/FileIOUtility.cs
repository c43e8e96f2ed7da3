/*
 * Saves objects to files and copies them in memory through BinaryFormatter, and loads assemblies
 * that are embedded as resources in the running assembly. WriteToBinaryFile and ReadFromBinaryFile
 * work as a pair. The reader sends every type named in the stream through ExpectedTypesBinder, and
 * it turns serialization, cast and argument failures into a default(T) result instead of an
 * exception. DeepCopy serializes into a MemoryStream and reads the object back, so T and
 * everything it references must be serializable. OnResolveAssembly has the shape of an
 * AppDomain.AssemblyResolve handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Globalization;

namespace CSFileIO
{
	public class FileIOUtility
	{
		/// <summary>
		/// FileMode.Create replaces any existing file. With append true, each call adds one more
		/// serialized object after the earlier ones, but ReadFromBinaryFile reads only the first.
		/// </summary>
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
            T result = default(T);
            // The file is opened outside the try, so a missing or locked file throws out of this
            // method instead of yielding default(T).
            FileStream fs = new FileStream(filePath, FileMode.Open);
            try
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new ExpectedTypesBinder(typeof(T));
                // An object of an allowed type that is not a T fails this cast. That
                // InvalidCastException is swallowed and default(T) is returned.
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
            // For example, a request for Foo with neutral culture looks for the resource
            // "Foo.dll", and with culture de it looks for "de\Foo.dll".
            string sResource = ayName.Name + ".dll";
            if (ayName.CultureInfo != null && !ayName.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                sResource = string.Format("{0}\\{1}", ayName.CultureInfo, sResource);
            }
            using (Stream ayStream = ayResult.GetManifestResourceStream(sResource))
            {
                // Returning null tells the runtime that this handler cannot supply the assembly.
                if (ayStream == null) return null;
                byte[] arrData = new byte[ayStream.Length];
                ayStream.Read(arrData, 0, arrData.Length);
                return Assembly.Load(arrData);
            }
        }

        /// <summary>
        /// Lets a file build only what a T can hold: the types of T's own assemblies (those of T
        /// and of its type arguments), and from the core library only strings, primitives, arrays
        /// and lists of these. Any other type stops the read with a SerializationException.
        /// </summary>
        private class ExpectedTypesBinder : SerializationBinder
        {
            private readonly Type expected;
            private readonly HashSet<Assembly> assemblies = new HashSet<Assembly>();

            public ExpectedTypesBinder(Type expected)
            {
                this.expected = expected;
                addAssemblies(expected);
                // Removing the core library means core types pass only through the explicit list
                // in isExpected. For List<int>, both List and int come from the core library, so
                // the set ends up empty.
                assemblies.Remove(typeof(object).Assembly);
            }

            private void addAssemblies(Type type)
            {
                // Arrays, pointers and by-ref types add only their element's assembly, so for
                // Bar[][] the recursion reaches Bar.
                if (type.HasElementType)
                {
                    addAssemblies(type.GetElementType());
                    return;
                }
                assemblies.Add(type.Assembly);
                foreach (Type argument in type.GetGenericArguments())
                {
                    addAssemblies(argument);
                }
            }

            private bool isExpected(Type type)
            {
                if (type.IsArray)
                {
                    return isExpected(type.GetElementType());
                }
                // Only List<> is unwrapped. Any other core generic, such as Dictionary<,>, falls
                // through to the assembly test below and is refused.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return isExpected(type.GetGenericArguments()[0]);
                }
                return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal)
                    || assemblies.Contains(type.Assembly);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null when the name cannot be resolved, and a null type is
                // refused as well.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !isExpected(type))
                {
                    // Throwing here aborts Deserialize. ReadFromBinaryFile catches the exception
                    // and prints this message.
                    throw new SerializationException("A " + expected.Name + " file does not hold " + typeName);
                }
                return type;
            }
        }

        public static T DeepCopy<T>(T other)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, other);
                // Serialize leaves the position at the end of the stream. Without this rewind,
                // Deserialize would start at the end and fail.
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
	}

}
