/*
 * Loads the saved launcher config, or a new one if none loads, optionally overwrites its
 * credentials from three arguments, saves it and prints the fields.
 */
using System;

namespace TOPLauncher.Example
{
    class Program
    {
        // Usage: Example [name password remember]
        static void Main(string[] args)
        {
            TOPLauncherConfig config = TOPLauncherConfig.Exists() ? TOPLauncherConfig.Load() : null;
            if (config == null)
            {
                config = new TOPLauncherConfig();
            }
            if (args.Length == 3)
            {
                config.name = args[0];
                config.password = args[1];
                // Boolean.Parse accepts only "true" or "false" in any case and otherwise throws
                // before Save runs.
                config.remember = Boolean.Parse(args[2]);
            }
            // Saved even without arguments, so a fresh default config is written on first run.
            config.Save();
            Console.WriteLine("name: {0}", config.name);
            Console.WriteLine("password: {0}", config.password);
            Console.WriteLine("remember: {0}", config.remember);
            Console.WriteLine("server: {0}", config.server);
            Console.WriteLine("registerLink: {0}", config.registerLink);
        }
    }
}
