// Stand-in for the installer tool's uninstall (installutil /u): Mono's installutil finds the
// plug-in's [RunInstaller(true)] class but never calls its Uninstall, so the host runs it itself.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using Ets;

namespace EtsHost
{
    public static class InstallerHost
    {
        /// <summary>
        /// uninstall [ASSEMBLY]: creates every public installer class marked [RunInstaller(true)] in the
        /// assembly (the gateway plug-in when none is named) and calls its Uninstall, as installutil /u does.
        /// </summary>
        public static int RunUninstall(Project project, string[] args)
        {
            Assembly assembly = args.Length > 0 ? Assembly.LoadFrom(args[0]) : typeof(JaldeLor.InstallerPlugin).Assembly;
            foreach (Type type in assembly.GetExportedTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
            {
                Console.WriteLine("Uninstall: {0}", type.FullName);
                ((Installer)Activator.CreateInstance(type)).Uninstall(new Hashtable());
            }
            return 0;
        }
    }
}
