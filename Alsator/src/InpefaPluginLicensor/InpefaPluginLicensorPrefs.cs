/*
 * Holds the licensor's preferences as a parsed XML tree and reads single settings from it. Load
 * parses the file and keeps its root only after checking the root's local name. Each Read method
 * then looks up children of that kept root by fixed element names, so none of them works until a
 * Load has succeeded, either from the constructor with load set or by a direct call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace InpefaPluginLicensor
{
    /// <summary>
    /// The licensor's preferences: an XML file with one element per setting under its root element.
    /// </summary>
    public class InpefaPluginLicensorPrefs
    {
        string filename;
        string rootXnodeName;
        XElement root;

        public InpefaPluginLicensorPrefs(string filename, string rootXnodeName, bool load)
        {
            this.filename = filename;
            this.rootXnodeName = rootXnodeName;
            if (load)
                Load();
        }

        /// <summary>
        /// Reads the file again; throws when its root element is not named rootXnodeName.
        /// </summary>
        public void Load()
        {
            XElement root = XDocument.Load(filename).Root;
            if (root.Name.LocalName != rootXnodeName)
            {
                throw new Exception(string.Format("The root XML node of \"{0}\" is \"{1}\", not \"{2}\".",
                    filename, root.Name.LocalName, rootXnodeName));
            }

            // Assigned only after the check, so a reload that finds another root name throws and
            // leaves the root of the previous load in place.
            this.root = root;
        }

        public int ReadMaxDaysBetweenGatewayUpdates()
        {
            // The explicit int conversion throws when the element is missing or its text is not an
            // integer.
            return (int)root.Element("MaxDaysBetweenGatewayUpdates");
        }

        public DateTime? ReadLastGatewayUpdateDate()
        {
            // A missing element gives null instead of throwing.
            return (DateTime?)root.Element("LastGatewayUpdateDate");
        }

        public Guid? ReadSessionStartedByCommanderUuid()
        {
            return (Guid?)root.Element("SessionStartedByCommanderUuid");
        }

        public List<string> ReadHiddenSessionMessages()
        {
            return root.Elements("HiddenSessionMessages").Elements("Message").Select(m => m.Value).ToList();
        }

        public List<string> ReadSessionStartedByCommanderErrors()
        {
            return root.Elements("SessionStartedByCommanderErrors").Elements("Error").Select(e => e.Value).ToList();
        }
    }
}
