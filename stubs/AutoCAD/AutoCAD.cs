// Stand-in for AutoCAD: not AutoCAD itself. It holds only the members of AutoCAD's managed API
// that the AppManager plug-in uses, and a Main that does the host's part: it loads plug-ins as
// NETLOAD does and runs the commands typed after its "Command: " prompt.
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    } // IExtensionApplication

    public enum CommandFlags
    {
        Modal = 0
    } // CommandFlags

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName;
        /// <summary>
        /// The group and flags are discarded here, unlike AutoCAD's attribute, which keeps both.
        /// </summary>
        public CommandMethodAttribute(string group, string globalName, CommandFlags flags) { this.GlobalName = globalName; }
    } // CommandMethodAttribute
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        // the host's version is this assembly's version
        public static Version Version { get { return typeof(Application).Assembly.GetName().Version; } }
    } // Application
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        public static HostApplicationServices Current = new HostApplicationServices();

        // the per-version product key under HKEY_LOCAL_MACHINE
        public string MachineRegistryProductRootKey
        {
            get { return @"Software\Autodesk\AutoCAD\R" + Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.ToString(2) + @"\ACAD-7101:409"; }
        }
    } // HostApplicationServices
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
    } // Editor
}

namespace Autodesk.AutoCAD.Host
{
    static class Program
    {
        // acad.exe PLUGIN.dll ...
        static void Main(string[] args)
        {
            // 1) create the product key where it is missing, as AutoCAD's installation would have
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(HostApplicationServices.Current.MachineRegistryProductRootKey).Close();

            // 2) load each plug-in as NETLOAD does
            List<IExtensionApplication> apps = new List<IExtensionApplication>();
            Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (string path in args)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetTypes())
                {
                    if (typeof(IExtensionApplication).IsAssignableFrom(type))
                    {
                        IExtensionApplication app = (IExtensionApplication)Activator.CreateInstance(type);
                        app.Initialize();
                        apps.Add(app);
                    }
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        CommandMethodAttribute command = (CommandMethodAttribute)Attribute.GetCustomAttribute(method, typeof(CommandMethodAttribute));
                        if (null != command)
                        {
                            commands[command.GlobalName] = method;
                        }
                    }
                }
            }

            // 3) run the typed commands until the end of input
            Console.Write("Command: ");
            for (string name = Console.ReadLine(); null != name; name = Console.ReadLine())
            {
                MethodInfo method;
                if (commands.TryGetValue(name.Trim(), out method))
                {
                    // Only static command methods can run here. AutoCAD also runs instance command
                    // methods on an object it creates.
                    method.Invoke(null, null);
                }
                else
                {
                    Console.WriteLine("Unknown command \"" + name.Trim() + "\".");
                }
                Console.Write("Command: ");
            }

            foreach (IExtensionApplication app in apps)
            {
                app.Terminate();
            }

        } // Main
    } // Program
}
