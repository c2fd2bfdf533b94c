// Stand-in for the AutoCAD host (not served here): `mono acad.exe ZendeNia.dll` loads the plug-in,
// calls its IExtensionApplication and runs the [CommandMethod]s named at the Command: prompt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    static class Host
    {
        static void Main(string[] args)
        {
            Assembly plugin = Assembly.LoadFrom(args[0]);
            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; } // types whose assemblies are missing (WPF under Mono) are left out

            IExtensionApplication app = null;
            Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in types.Where(t => t != null))
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                    app = (IExtensionApplication)Activator.CreateInstance(type);
                // Only static methods are gathered here, so a [CommandMethod] on an instance
                // method, which AutoCAD runs on an instance it creates, is not found by this stub.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                    foreach (CommandMethodAttribute command in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                        commands[command.GlobalName] = method;
            }

            if (app != null)
                app.Initialize();
            Document doc = Core.Application.DocumentManager.MdiActiveDocument;
            string line;
            Console.Write("\nCommand: ");
            while ((line = Console.ReadLine()) != null)
            {
                doc.Queued.Enqueue(line);
                while (doc.Queued.Count > 0)
                    Run(commands, doc.Queued.Dequeue().Trim());
                Console.Write("\nCommand: ");
            }
            if (app != null)
                app.Terminate();
        }

        static void Run(Dictionary<string, MethodInfo> commands, string name)
        {
            MethodInfo method;
            if (name.Length == 0)
                return;
            if (!commands.TryGetValue(name, out method))
            {
                Console.Write("\nUnknown command \"{0}\".", name.ToUpper());
                return;
            }
            try
            {
                method.Invoke(null, null);
            }
            catch (Exception e)
            {
                Console.Write("\n" + (e.InnerException ?? e).Message);
            }
        }
    }
}
