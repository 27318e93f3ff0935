// The stand-in phone: starts the PELTAFEN app on the Android stand-in and runs one device command per input line.
using System;
using System.IO;
using Android.StandIn;

namespace PELTAFEN.DeviceHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = Environment.GetEnvironmentVariable("PELTAFEN_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir)) dataDir = Path.Combine(Path.GetTempPath(), "peltafen-device");
            Device.Start(typeof(PELTAFEN.Android.MainApplication), dataDir);
            Console.WriteLine(Device.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                Console.WriteLine("> " + line);
                Console.WriteLine(Device.Run(line));
            }
            Device.Stop();
            return 0;
        }
    }
}
