/*
 * Holds the launcher's login settings and keeps them as XML in a file whose relative name resolves
 * against the current working directory. Save writes the instance's public fields to the file,
 * Load reads them back, and Exists lets callers check for the file first. Save and Load print any
 * exception to the console instead of throwing it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TOPLauncher
{
    /// <summary>
    /// XmlSerializer needs this public class, its public parameterless constructor and its public
    /// fields.
    /// </summary>
    public class TOPLauncherConfig
    {
        // Name and password
        public string name = "";
        public string password = "";

        // Should we remember them?
        public bool remember = true;

        // The server to authenticate with
        public string server = "auth-server.example";

        // Registration link
        public string registerLink = "http://auth-server.example/top/register.php";

        // Constructor
        public TOPLauncherConfig()
        {
        }

        // Config file name
        private static string fileName = "TOPLauncherConfig.xml";

        // Save it to file
        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TOPLauncherConfig));
                // StreamWriter replaces any existing file with the new contents.
                using (StreamWriter w = new StreamWriter(fileName))
                {
                    serializer.Serialize(w, this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static bool Exists()
        {
            return File.Exists(fileName);
        }

        // Load it from file
        public static TOPLauncherConfig Load()
        {
            // Stays null if the file is missing or can't be parsed, so callers get null rather
            // than an exception.
            TOPLauncherConfig config = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TOPLauncherConfig));
                using (StreamReader reader = new StreamReader(fileName))
                {
                    config = (TOPLauncherConfig)serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return config;
        }
    }
}
