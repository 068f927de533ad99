// Stand-in for the host program: opens the simulated project (stubs/Ets/Project.cs), runs one command
// that calls a plug-in as the host would, and saves the project, so what one command stores is there
// for the next.
using System;
using System.Collections.Generic;
using System.Linq;
using Ets;

namespace EtsHost
{
    public static class Program
    {
        /// <summary>The commands: name, what follows it, and what runs it on the open project.</summary>
        public static readonly Dictionary<string, Tuple<string, Func<Project, string[], int>>> Commands =
            new Dictionary<string, Tuple<string, Func<Project, string[], int>>>
            {
                { "menu", Tuple.Create<string, Func<Project, string[], int>>("[N]  context menu of the alarm panel; N chooses entry N without the popup", ContextMenuHost.Run) },
                { "show", Tuple.Create<string, Func<Project, string[], int>>("     prints the devices' objects and parameters", Show) },
                { "parameters", Tuple.Create<string, Func<Project, string[], int>>("[NAME]  parameter dialog of the gateway (the first, or the one named)", ParameterDialogHost.RunParameters) },
                { "copy", Tuple.Create<string, Func<Project, string[], int>>("[NAME]  copies the gateway; the plug-in copies its settings (OnAddDevice)", ParameterDialogHost.RunCopy) },
                { "download", Tuple.Create<string, Func<Project, string[], int>>("[parameters]  downloads the gateway (with parameters: its configuration tables too)", DownloadHost.RunDownload) },
                { "info", Tuple.Create<string, Func<Project, string[], int>>("     reads the gateway's device info", DownloadHost.RunInfo) },
                { "uninstall", Tuple.Create<string, Func<Project, string[], int>>("     runs the gateway plug-in's installer Uninstall, as installutil /u does", InstallerHost.RunUninstall) },
            };

        [STAThread]
        public static int Main(string[] args)
        {
            // --telegrams FILE: the EnOcean telegrams that reach the gateways' radio, in order (EnOceanRadio)
            EnOceanRadio radio = null;
            if (args.Length > 2 && args[1] == "--telegrams")
            {
                radio = EnOceanRadio.FromFile(args[2]);
                args = args.Take(1).Concat(args.Skip(3)).ToArray();
            }
            if (args.Length < 2 || !Commands.ContainsKey(args[1]))
            {
                Console.Error.WriteLine("usage: EtsHost.exe PROJECT [--telegrams FILE] COMMAND...  (the project file is created when missing)");
                foreach (var command in Commands)
                    Console.Error.WriteLine("  " + command.Key + " " + command.Value.Item1);
                return 2;
            }
            Project project = Project.Open(args[0]);
            if (radio != null) radio.Reach(project.Devices);
            int result = Commands[args[1]].Item2(project, args.Skip(2).ToArray());
            if (radio != null)
                foreach (byte[] telegram in radio.Sent)
                    Console.WriteLine("Sent by the gateway: " + EnOceanRadio.Format(telegram));
            project.Save(args[0]);
            return result;
        }

        private static int Show(Project project, string[] args)
        {
            foreach (Device device in project.Devices)
            {
                ApplicationProgram program = device.Program;
                Console.WriteLine("Device \"{0}\": application program \"{1}\", manufacturer {2}, device type 0x{3:X4}, version 0x{4:X2}",
                    device.Name, program.Name, program.Manufacturer.ID, program.DeviceType, program.Version);
                Console.WriteLine("Communication objects:");
                foreach (DeviceComObject comObject in device.ComObjects)
                    Console.WriteLine("  {0,4} (UniqueNumber {1}) {2} [{3}{4}{5}{6}{7}]{8}{9}", comObject.CommunicationObjectNumber,
                        comObject.CommunicationObject.UniqueNumber, comObject.Name,
                        comObject.CommunicationEnabled ? "C" : "-", comObject.ReadEnabled ? "R" : "-", comObject.WriteEnabled ? "W" : "-",
                        comObject.TransmissionEnabled ? "T" : "-", comObject.UpdateEnabled ? "U" : "-",
                        comObject.Visible ? "" : " hidden",
                        string.Concat(comObject.Associations.Cast<EIBA.Interop.EtecDOM.IAssociation>().Select(a => " " + a.GroupAddress.Format(""))));
                Console.WriteLine("Parameters:");
                foreach (DeviceParameterValue parameter in device.Parameters)
                    Console.WriteLine("  {0} {1} = {2}", parameter.Parameter.UniqueNumber, parameter.Parameter.Name, parameter.Value);
                foreach (string creator in device.ExtDataCreators)
                    Console.WriteLine("Extended data of \"{0}\": {1} bytes", creator, ((byte[])device.ReadExtData(creator)).Length);
            }
            return 0;
        }
    }
}
