using System;
using System.Collections.Generic;

namespace Example
{
    /// <summary>
    /// Runs the licensor through EvleVan.Commander as a host program does.
    /// Arguments: licensor executable, preferences file, its root node name, and "hidden" for a
    /// hidden run.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: Example.exe <licensor exe> <preferences file> <root node name> [hidden]");
                return 2;
            }

            EvleVan.Commander commander = new EvleVan.Commander(args[0], args[1], args[2]);
            Console.WriteLine("CodeMeter service running: {0}", commander.IsCodeMeterServiceRunning());
            Console.WriteLine("Max days between gateway updates: {0}", commander.GetMaxDaysBetweenGatewayUpdates());
            Console.WriteLine("Last gateway update: {0}", commander.GetLastGatewayUpdateDate());

            List<string> messages = new List<string>();
            bool success = commander.RunLicensor(args.Length > 3 && args[3] == "hidden", messages);
            Console.WriteLine("Licensor run succeeded: {0}", success);
            foreach (string message in messages)
                Console.WriteLine("  {0}", message);

            return success ? 0 : 1;
        }
    }
}
