// Stand-in for the host's download engine: the multi-pass download ("program device") and the device
// info read of a device whose plug-in takes part in them, as seen from the plug-in's side. Each pass the
// plug-in builds an image and a procedure stream; the host runs the procedures on the device (the
// simulated gateway, stubs/Ets/Gateway.cs) and hands the image with the loaded segments back in the
// next pass. A pass the device cannot carry out goes to the plug-in's error handler. Written from the
// plug-in's callers (CalveRia.MultiPassPlugInAdapter); not the host's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CalveRia;
using EIBA.DownloadImageHelper;
using EIBA.Interop.EtecHawk;
using Ets;

namespace EtsHost
{
    /// <summary>
    /// Runs a download or a device info read of one project device through the plug-in's
    /// MultiPassPlugInAdapter, a new adapter for each run (as the host creates it). The progress
    /// goes to the output: a line whenever the text or the percentage shown changes.
    /// </summary>
    public class DownloadHost : HawkProgressGear, IHawkUIText
    {
        private readonly Device _device;
        private readonly TextWriter _output;
        private readonly Dictionary<uint, string> _texts = new Dictionary<uint, string>();
        private string _shownText = "";
        private string _lastLine;

        public DownloadHost(Device device, TextWriter output)
        {
            _device = device;
            _output = output;
        }

        /// <summary>Passes run so far.</summary>
        public int Passes { get; private set; }

        /// <summary>What ended the run: "Finish", or the message of the abort.</summary>
        public string Message { get; private set; }

        #region host commands

        /// <summary>`download [parameters]`: the gateway's download; with "parameters" its configuration tables too.</summary>
        public static int RunDownload(Project project, string[] args)
        {
            Device device = FindGatewayDevice(project);
            if (device == null)
                return 2;
            return new DownloadHost(device, Console.Out).Download(args.Contains("parameters")) == HResults.HAWK_S_EXECUTE_FINAL ? 0 : 1;
        }

        /// <summary>`info`: reads the gateway's device info and prints it.</summary>
        public static int RunInfo(Project project, string[] args)
        {
            Device device = FindGatewayDevice(project);
            if (device == null)
                return 2;
            List<KeyValuePair<string, string>> info = new DownloadHost(device, Console.Out).ReadDeviceInfo();
            if (info == null)
                return 1;
            foreach (KeyValuePair<string, string> row in info)
                Console.WriteLine("{0}: {1}", row.Key.Trim(), row.Value);
            return 0;
        }

        /// <summary>The project's device that a simulated gateway answers for.</summary>
        private static Device FindGatewayDevice(Project project)
        {
            Device device = project.Devices.FirstOrDefault(d => Gateway.Of(d) != null);
            if (device == null)
                Console.Error.WriteLine("The project has no device on the bus (no gateway).");
            return device;
        }

        #endregion

        #region download

        /// <summary>
        /// Calls MultiPassCreateImage pass by pass (dwOptions bit 0: parameters) until the plug-in
        /// ends the run: HAWK_S_EXECUTE_FINAL ("Finish"; the last pass's procedures still run) or
        /// E_ABORT, which is returned. A pass the gateway cannot carry out goes to OnExecutionFailed,
        /// whose E_ABORT and text end the run.
        /// </summary>
        public int Download(bool parameters)
        {
            MultiPassPlugInAdapter adapter = new MultiPassPlugInAdapter();
            IDeviceData deviceData = new DeviceData(_device);
            uint options = parameters ? 1u : 0u;
            IMAGE_SEGMENTS image = new IMAGE_SEGMENTS();
            while (true)
            {
                IMAGE_SEGMENTS imageOut = new IMAGE_SEGMENTS();
                IStream procedures = null;
                short percent = 0;
                bool final = false;
                try
                {
                    adapter.MultiPassCreateImage(deviceData, null, default(DEVICE_ACCESS_TYPE), this, options, ref image, out imageOut, out procedures, out percent);
                }
                catch (COMException e) when (e.ErrorCode == HResults.HAWK_S_EXECUTE_FINAL)
                {
                    final = true;
                }
                catch (COMException e)
                {
                    return End(e.ErrorCode, e.Message);
                }
                Passes++;
                Show(percent);
                try
                {
                    image = Run(imageOut, procedures);
                }
                catch (COMException e)
                {
                    try
                    {
                        adapter.OnExecutionFailed(e.ErrorCode, deviceData, null, default(DEVICE_ACCESS_TYPE), this, options, ref imageOut);
                        return End(HResults.E_ABORT, e.Message);
                    }
                    catch (COMException handled)
                    {
                        return End(handled.ErrorCode, handled.Message);
                    }
                }
                if (final)
                    return End(HResults.HAWK_S_EXECUTE_FINAL, "Finish");
            }
        }

        private int End(int result, string message)
        {
            Message = message;
            if (result == HResults.HAWK_S_EXECUTE_FINAL)
                _output.WriteLine("Download finished after {0} passes.", Passes);
            else
                _output.WriteLine("Download aborted (0x{0:X8}) after {1} passes: {2}", result, Passes, message);
            return result;
        }

        #endregion

        #region device info

        /// <summary>
        /// Calls SpecifyNextDeviceInfoRead pass by pass until it finishes, then FormatDeviceInfo;
        /// the rows (item, value), or null when the read failed (the reason is printed).
        /// </summary>
        public List<KeyValuePair<string, string>> ReadDeviceInfo()
        {
            MultiPassPlugInAdapter adapter = new MultiPassPlugInAdapter();
            IMAGE_SEGMENTS image = new IMAGE_SEGMENTS();
            try
            {
                bool final = false;
                while (!final)
                {
                    IMAGE_SEGMENTS imageOut = new IMAGE_SEGMENTS();
                    IStream procedures = null;
                    short percent = 0;
                    try
                    {
                        adapter.SpecifyNextDeviceInfoRead(null, default(DEVICE_ACCESS_TYPE), this, ref image, out imageOut, out procedures, out percent);
                    }
                    catch (COMException e) when (e.ErrorCode == HResults.HAWK_S_EXECUTE_FINAL)
                    {
                        final = true;
                    }
                    Passes++;
                    image = Run(imageOut, procedures);
                }
            }
            catch (COMException e)
            {
                Message = e.Message;
                _output.WriteLine("The device info could not be read (0x{0:X8}): {1}", e.ErrorCode, e.Message);
                return null;
            }

            uint count;
            IntPtr items, values;
            adapter.FormatDeviceInfo(null, default(DEVICE_ACCESS_TYPE), this, ref image, out count, out items, out values);
            List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < count; i++)
                rows.Add(new KeyValuePair<string, string>(TakeBstr(items, i), TakeBstr(values, i)));
            Marshal.FreeCoTaskMem(items);
            Marshal.FreeCoTaskMem(values);
            Message = "Finish";
            return rows;
        }

        private static string TakeBstr(IntPtr array, int index)
        {
            IntPtr bstr = Marshal.ReadIntPtr(array, index * IntPtr.Size);
            string text = Marshal.PtrToStringBSTR(bstr);
            Marshal.FreeBSTR(bstr);
            return text;
        }

        #endregion

        #region running a pass on the device

        /// <summary>
        /// Runs the pass's procedures on the gateway and gives the image with the loaded segments.
        /// A procedure the gateway cannot carry out throws a COMException with the HRESULT.
        /// </summary>
        private IMAGE_SEGMENTS Run(IMAGE_SEGMENTS image, IStream procedures)
        {
            ImageHelper helper = new ImageHelper();
            helper.Attach(image, procedures);
            foreach (Procedure procedure in helper.Procedures)
            {
                try
                {
                    Run(procedure, helper);
                }
                catch (Exception e) when (e is KeyNotFoundException || e is ArgumentException)
                {
                    throw HResultCodes.Exception(HResultCodes.FALCON_E_ACCESS_REFUSED, e.Message);
                }
            }
            return helper.CreateNativeSegments();
        }

        private void Run(Procedure procedure, ImageHelper helper)
        {
            byte[] data = procedure.ProcedureData;
            switch (procedure.EibAdm1Code)
            {
                case Procedure.EibAdm1Codes.PROGRESS_TEXT:
                    SetProgressText((uint)(data[1] << 24 | data[2] << 16 | data[3] << 8 | data[4]));
                    break;
                case Procedure.EibAdm1Codes.BUSPROOF:
                    AnsweringGateway();
                    break;
                case Procedure.EibAdm1Codes.WRITE_PROPERTY:
                    {
                        ushort start = (ushort)(data[3] << 8 | data[4]);
                        ushort count = data[5];
                        byte[] value = data.Skip(6).ToArray();
                        Gateway gateway = AnsweringGateway();
                        gateway.WriteProperty(data[1], data[2], start, count, value.Length / count, value, null);
                        // written with verify: read back and compare
                        if (!gateway.ReadProperty(data[1], data[2], start, count, value.Length / count).SequenceEqual(value))
                            throw HResultCodes.Exception(HResultCodes.HAWK_E_COMPARE_FAILED, "Property " + data[2] + " of object " + data[1] + " reads back another value.");
                        break;
                    }
                case Procedure.EibAdm1Codes.READ_PROPERTY:
                    {
                        ushort start = (ushort)(data[1] << 8 | data[2]);
                        ushort count = data[5];
                        ImageSegment segment = helper.FindImageSegment(new ResourceLocation(ADDRESS_SPACE.AS_OBJI, data[3], data[4]));
                        if (segment == null)
                            throw new ArgumentException("The image has no segment for property " + data[4] + " of object " + data[3] + ".");
                        byte[] value = AnsweringGateway().ReadProperty(data[3], data[4], start, count, (int)segment.DataSize / count);
                        Array.Copy(value, segment.Data, value.Length);
                        break;
                    }
                case Procedure.EibAdm1Codes.WRITE_MEMORY:
                    {
                        uint address = (uint)(data[1] << 24 | data[2] << 16 | data[3] << 8 | data[4]);
                        ImageSegment segment = helper.FindImageSegment(new ResourceLocation(ADDRESS_SPACE.ADDRESS_SPACE_MEMORY_SELF, address));
                        if (segment == null)
                            throw new ArgumentException("The image has no memory segment at 0x" + address.ToString("X4") + ".");
                        AnsweringGateway().WriteMemory(address, segment.Data, segment.Mask);
                        break;
                    }
                // START, END, disconnect and the property declarations send nothing to the device.
            }
        }

        /// <summary>The gateway that answers for the device.</summary>
        private Gateway AnsweringGateway()
        {
            Gateway gateway = Gateway.Of(_device);
            if (gateway == null)
                throw HResultCodes.Exception(HResultCodes.FALCON_E_NO_ANSWER, "No device answers for \"" + _device.Name + "\".");
            return gateway;
        }

        #endregion

        #region progress (HawkProgressGear, IHawkUIText)

        public void DefineText(uint id, string text)
        {
            _texts[id] = text;
        }

        public void SetProgressText(uint id)
        {
            string text;
            if (_texts.TryGetValue(id, out text))
                _shownText = text;
        }

        private void Show(short percent)
        {
            string line = string.Format("[{0,3}%] {1}", percent, _shownText);
            if (line != _lastLine)
                _output.WriteLine(line);
            _lastLine = line;
        }

        #endregion

        /// <summary>The device of the download, as the host hands it to the plug-in.</summary>
        private class DeviceData : IDeviceData
        {
            private readonly Device _device;

            public DeviceData(Device device)
            {
                _device = device;
            }

            public void get_DeviceRef(out object ppDevice)
            {
                ppDevice = _device;
            }
        }
    }
}
