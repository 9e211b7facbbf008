// Stand-in for the outside IF service executable: IFService.exe <folder> <ip> <port>.
using System;
using System.Globalization;
using System.Threading;

namespace EVRELIO.SNET.EXECUTOR.IFService
{
    /// <summary>Runs the IF service stand-in until Enter is pressed or the process ends.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[2], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("Usage: IFService.exe <folder> <ip> <port>");
                return 1;
            }

            using (var host = new IfServiceHost(args[0], args[1], port))
            {
                host.Start();
                Console.WriteLine("IF service serving " + args[0] + " on http://" + args[1] + ":" + args[2] + "/; press Enter to stop.");
                if (Console.ReadLine() == null)
                {
                    // No console input (e.g. started by another program): serve until the process ends.
                    Thread.Sleep(Timeout.Infinite);
                }
            }

            return 0;
        }
    }
}
