// Example: opens a controller at the IPv4 address given on the command line, prints what it
// reports about itself, and closes.   mono Example.exe 127.0.0.1
using System;
using System.Linq;
using Omron.Evtarel.Modules.DisplacementSensorSDK;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example.exe <controller IPv4 address>");
            return 2;
        }
        byte[] ip = args[0].Split('.').Select(byte.Parse).ToArray();
        using (var comm = new DSComm(DSComm.Version.ZW2))
        {
            int ret = comm.Open(ip, () => Console.WriteLine("controller disconnected"));
            if (ret != 0)
            {
                Console.Error.WriteLine("Open failed: " + ret);
                return 1;
            }
            string version, serial, name;
            comm.GetSoftwareVersion(out version);
            comm.GetSensorSerialNumber(out serial);
            comm.GetSensorName(out name);
            Console.WriteLine("HardwareType: " + comm.HardwareType);
            Console.WriteLine("Version:      " + version);
            Console.WriteLine("Serial:       " + serial);
            Console.WriteLine("Name:         " + name);
            return comm.Close();
        }
    }
}
