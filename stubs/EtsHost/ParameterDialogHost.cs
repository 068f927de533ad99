// Stand-in for what the host does with the gateway's parameter plug-in (JaldeLor.UiPlugInAdapter):
// it opens the device's parameter dialog, and tells the plug-in when a device is copied.
using System;
using System.Linq;
using EIBA.Interop.EtecDOM;
using Ets;
using JaldeLor;

namespace EtsHost
{
    public static class ParameterDialogHost
    {
        /// <summary>The gateway of that name, else the first gateway of the project; null (with a message) when there is none.</summary>
        private static Device FindGateway(Project project, string[] args)
        {
            Device device = project.Devices.Find(d => d.Program.Name == GatewayDevice.ProgramName && (args.Length == 0 || d.Name == args[0]));
            if (device == null)
                Console.Error.WriteLine("The project holds no gateway device" + (args.Length == 0 ? "." : " named \"" + args[0] + "\"."));
            return device;
        }

        /// <summary>
        /// parameters [NAME]: the parameter dialog of the gateway, as the host opens it: a new
        /// adapter, SetObjects with the device, GetPages, ShowModal.
        /// </summary>
        public static int RunParameters(Project project, string[] args)
        {
            Device device = FindGateway(project, args);
            if (device == null)
                return 1;
            UiPlugInAdapter adapter = new UiPlugInAdapter();
            object unknown = device;
            adapter.SetObjects(1, ref unknown);
            tagCAUUID pages;
            adapter.GetPages(out pages);
            Console.WriteLine("Parameter dialog of \"{0}\" ({1} page)", device.Name, pages.cElems);
            _RemotableHandle owner = new _RemotableHandle();
            adapter.ShowModal(ref owner);
            PrintState(device);
            return 0;
        }

        /// <summary>
        /// copy [NAME]: the gateway is copied into the project (GatewayDevice.Copy), the plug-in is
        /// told (OnAddDevice(copy, gateway)), then asked whether the copy's parameters are downloaded.
        /// </summary>
        public static int RunCopy(Project project, string[] args)
        {
            Device gateway = FindGateway(project, args);
            if (gateway == null)
                return 1;
            Device copy = GatewayDevice.Copy(gateway, gateway.Name + " (copy " + project.Devices.Count + ")");
            project.Devices.Add(copy);
            Console.WriteLine("Copied \"{0}\" to \"{1}\"", gateway.Name, copy.Name);

            new UiPlugInAdapter().OnAddDevice(copy, gateway);
            Console.Write("OnAddDevice: ");
            PrintState(copy);
            bool downloaded = new UiPlugInAdapter().areParametersDownloaded(copy, copy);
            Console.WriteLine("areParametersDownloaded: {0}", downloaded);
            return 0;
        }

        /// <summary>The settings the device holds (devices by name) and its ParametersLoaded flag.</summary>
        private static void PrintState(Device device)
        {
            byte[] blob = (byte[])device.ReadExtData(Constants.bstrText_for_settings);
            Settings_v2 settings = blob == null ? null : new UiPlugInAdapter().getSettingsFromDatabase(device, device);
            if (settings == null)
                Console.WriteLine("\"{0}\" holds no settings; ParametersLoaded {1}", device.Name, device.ParametersLoaded);
            else
                Console.WriteLine("\"{0}\" holds settings \"{1}\" ({2} bytes, stored {3}) with {4} device(s): {5}; ParametersLoaded {6}",
                    device.Name, settings.KNXENOdeviceName, blob.Length, settings.dateTime_lastTimeStored, settings.ListOfDevices_v2.Count,
                    string.Join(", ", settings.ListOfDevices_v2.Values.Select(d => d.name)),
                    device.ParametersLoaded);
            Constants.settings = null;
            Constants._theDevice = null;
        }
    }
}
