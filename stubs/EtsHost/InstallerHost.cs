// Stand-in for the installer tool's uninstall (installutil /u): Mono's installutil finds the
// plug-in's [RunInstaller(true)] class but never calls its Uninstall, so the host runs it itself.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using Ets;

namespace EtsHost
{
    public static class InstallerHost
    {
        /// <summary>
        /// uninstall: creates every public installer class marked [RunInstaller(true)] in the gateway
        /// plug-in's assembly and calls its Uninstall, as installutil /u does.
        /// </summary>
        public static int RunUninstall(Project project, string[] args)
        {
            foreach (Type type in typeof(JaldeLor.InstallerPlugin).Assembly.GetExportedTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
            {
                Console.WriteLine("Uninstall: {0}", type.FullName);
                ((Installer)Activator.CreateInstance(type)).Uninstall(new Hashtable());
            }
            return 0;
        }
    }
}
