// Starts the gateway module stand-in (see Gateway.cs):
// GatewayModule.exe <TCP port> <module id: 7590, 7828 or 7838> <firmware, e.g. 1.20> <meters file>
namespace GatewayModule
{
    using System;
    using System.IO;
    using System.Threading;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: GatewayModule.exe <TCP port> <module id: 7590, 7828 or 7838> <firmware, e.g. 1.20> <meters file>");
                return 2;
            }
            Gateway module = new Gateway(Convert.ToInt32(args[1], 16), args[2], File.ReadAllLines(args[3]));
            module.Start(Convert.ToInt32(args[0]));
            Console.WriteLine("Module " + args[1] + " listening on 127.0.0.1:" + module.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
