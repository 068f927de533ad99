using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Text;
using EIBA.Interop.EtecDOM;
using JaldeLor.Properties;
using static JaldeLor.MyExceptions;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace JaldeLor
{
	public class BlobAccess
	{
		// Write the data for your bstrCreator from your PlugIn
		// BEGIN OF SAMPLE CODE

		public static void writeStringToBlob ( string bstrCreator, IDevice _theDevice, object data )
		{
			// Get the ExtData interface
			IDeviceExtData extDat = _theDevice as IDeviceExtData;

			// Save the example string
			extDat.WriteExtData (bstrCreator, Encoding.Unicode.GetBytes(data as string) );
		}
		// END OF SAMPLE CODE

		// Read the parameters for your bstrCreator in your PlugIn
		// BEGIN OF SAMPLE CODE

		public static string readStringFromBlob ( string bstrCreator, IDevice _theDevice )
		{
			// Get the ExtData interface
			IDeviceExtData extDat = _theDevice as IDeviceExtData;

			// Read the data
			object ted = extDat.ReadExtData (bstrCreator);

			// Is there BLOB data?
			if ( (ted != null) &&  (ted != System.Convert.DBNull) )
			{
				// got a anything other than zero length array
				if ( (ted as byte[]).Length > 0  )
				{
					// Type cast
					return Encoding.Unicode.GetString(ted as byte[]);
				}
			}
			// Reached when the blob is missing, DBNull or empty; the message wraps the creator
			// name between two resource strings.
			throw new InvalidOperationException(Resources.ResourceManager.GetString("error17") + bstrCreator + Resources.ResourceManager.GetString("error18"));
		}
		// END OF SAMPLE CODE

		// Write the data for your bstrCreator from your PlugIn
		// BEGIN OF SAMPLE CODE
		public static bool saveObjectToBlob ( configuration dialog, string bstrCreator, IDevice _theDevice, object obj )
		{
			// Get the ExtData interface
			IDeviceExtData extDat = _theDevice as IDeviceExtData;
			byte[] bytes = serialize (obj);
			// Save
			extDat.WriteExtData(bstrCreator, bytes);
			return true;
		}

		public static byte[] serialize ( object obj)
		{
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			bf.Serialize(ms, obj);
			return ms.ToArray();
		}
		// END OF SAMPLE CODE

		public static object loadObjectFromBlob ( configuration dialog, string bstrCreator, IDevice _theDevice, IDeviceExtData idevExtData )
		{
			// Falls back to the explicitly passed interface when the device does not expose it.
			IDeviceExtData extDat = _theDevice as IDeviceExtData;

			if (extDat == null)
			{
				extDat = idevExtData;
			}
			object ted;

			try
			{
				// Any read failure is reported as null, the same as an absent blob.
				ted = extDat.ReadExtData (bstrCreator);
			}
			catch
			{
				return null;
			}
		

			// Is there BLOB data?
			if ( (ted != null) &&  (ted != System.Convert.DBNull) )
			{
				byte[] bytes = (byte[])ted;
				
				// pasamos de bytes a serializado
				Settings deserializa = null;
				Settings_v2 deserializa_v2 = null;
				// The v2 format is tried first and then the older one. Each failure is swallowed
				// so the other attempt still runs, and a v2 result wins when both succeed.
				try
				{
					// The resolver is attached only for these two deserializations. Both calls
					// catch their own exceptions, so the detach below is always reached.
					AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
					try
					{
						deserializa_v2 = Deserialize_as_Settings_v2(bytes);
					}
					catch (Exception)
					{
					}
					try
					{
						deserializa = Deserialize_as_Settings (bytes);
					}
					catch (Exception)
					{
					}
					AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
				}
				catch (Exception)
				{
					throw new MyErrorException( Resources.ResourceManager.GetString("error16").Replace("{#}", "\n" ));
				}
				
				if( deserializa_v2 != null )
					return deserializa_v2;
				else if( deserializa != null )
					return deserializa;
				else return null;
			}
			return null;
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				Assembly ret = null;
				string name = args.Name.Split(',')[0];
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

				foreach (Assembly assembly in assemblies)
				{
					if (name == assembly.FullName.Split(',')[0])
					{
						ret = assembly;
						break;
					}
				}
				return ret;
			}
			catch
			{
			}
			return Assembly.GetExecutingAssembly();
		}

		public static Settings Deserialize_as_Settings( byte[] b)
		{
			Settings stg_current = null;
			BinaryFormatter bin = new BinaryFormatter();
			
			using (MemoryStream strm_streamToLoadTo = new MemoryStream(b))
			{
				bin.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
				stg_current = (Settings)bin.Deserialize(strm_streamToLoadTo);
				// Dispose of the resources used by strm_streamToLoadFrom
				strm_streamToLoadTo.Close();
				
				return stg_current;
			}
		}
		
			public static Settings_v2 Deserialize_as_Settings_v2( byte[] b)
		{
			Settings_v2 stg_current = null;
			BinaryFormatter bin = new BinaryFormatter();
			
			using (MemoryStream strm_streamToLoadTo = new MemoryStream(b))
			{
				bin.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
				stg_current = (Settings_v2)bin.Deserialize(strm_streamToLoadTo);
				// Dispose of the resources used by strm_streamToLoadFrom
				strm_streamToLoadTo.Close();
				
				return stg_current;
			}
		}

		/// <summary>
		/// Ignores the assembly recorded in the stream and binds every type to the executing
		/// assembly, so blobs written by another build of it still map onto the current types.
		/// </summary>
		sealed class AllowAllAssemblyVersionsDeserializationBinder : SerializationBinder
		{
	        public override Type BindToType(string assemblyName, string typeName)
	        {
	          	assemblyName = Assembly.GetExecutingAssembly().FullName;
	            Type typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
				return typeToDeserialize;
			}
        }
	}
}
