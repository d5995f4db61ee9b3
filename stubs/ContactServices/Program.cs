/*
 * Stand-in: starts every stand-in service of this assembly on its loopback port until Ctrl-C.
 * Usage: ContactServices.exe [dataFolder]   (default: data/ beside the program, the build's copy of stubs/data)
 * A service is a StubService with a constructor taking the data folder and a static DefaultPort.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ContactServices
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            foreach (Type type in typeof(Program).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(StubService)) && !t.IsAbstract).OrderBy(t => t.Name))
            {
                int port = (int)type.GetField("DefaultPort", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                StubService service = (StubService)Activator.CreateInstance(type, dataFolder);
                service.Start(port);
                Console.WriteLine($"{type.Name} on {service.BaseUrl}");
            }
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            return 0;
        }
    }
}
