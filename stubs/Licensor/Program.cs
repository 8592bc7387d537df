// Stand-in for the licensor program that EvleVan.Commander starts, which is another program and not
// part of this project. It answers a run as the licensor does, through its preferences file (found
// through the environment variable LICENSOR_PREFS), and changes no licence and no gateway-update date.
using System;
using System.Xml.Linq;

namespace Licensor
{
    static class Program
    {
        static int Main(string[] args)
        {
            string runUuid = null;
            bool hidden = false;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/started_by_commander:"))
                    runUuid = arg.Substring("/started_by_commander:".Length);
                else if (arg == "/run_hidden")
                    hidden = true;
            }

            string filename = Environment.GetEnvironmentVariable("LICENSOR_PREFS");
            XDocument prefs;
            try
            {
                prefs = XDocument.Load(filename);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Cannot read the licensor preferences file \"{0}\": {1}", filename, ex.Message);
                return 1;
            }

            XElement root = prefs.Root;
            root.SetElementValue("SessionStartedByCommanderUuid", runUuid);
            // A shown run leaves the messages of earlier hidden runs as they are.
            if (hidden)
            {
                root.SetElementValue("HiddenSessionMessages", null);
                root.Add(new XElement("HiddenSessionMessages",
                    new XElement("Message", "Licensor stand-in ran hidden for run " + runUuid + ".")));
            }
            root.SetElementValue("SessionStartedByCommanderErrors", null);
            prefs.Save(filename);

            return 0;
        }
    }
}
