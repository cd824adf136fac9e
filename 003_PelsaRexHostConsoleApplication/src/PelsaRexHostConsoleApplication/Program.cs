/*
 * Console host that needs a configuration file path as its first argument, sets up log4net from a
 * file beside the executable, and builds a ModuleLoader from that path, which creates the
 * statically defined module instances. It then redraws a text menu and reads lines until the user
 * enters 9, after which the loader is disposed. Without an argument it only prints usage and
 * exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using log4net.Config;

using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.ConnectionPoints;
using System.Linq;

namespace NorveTia.PelsaRexHostConsoleApplication
{
    internal class Program
    {
        #region Private data

        /// <summary>
        /// Pairs one module instance with its wires; this is the value type stored per instance ID.
        /// </summary>
        private struct DynamicModuleContext
        {
            public ModuleBase module;
            public List<Wire> wires;
        }

        private static ModuleLoader _loader;

        //  Dynamically loaded modules (keyed by instance ID); note
        //  that the instances are not connected to each other.
        private static Dictionary<string, DynamicModuleContext> _collectionDynamicModules;

        #endregion

        #region Private functions

        private static void Main(string[] args)
        {
            //  process arguments
            if (args.Count() < 1)
            {
                // With no argument, Main returns before logging or the loader are set up;
                // arguments after the first are ignored.
                ShowApplicationHelp();
                return;
            }

            //  initialize log4net
            FileInfo processFile = new FileInfo(typeof(Program).Assembly.Location);
            // The path is built from the assembly's folder rather than the working directory, so
            // starting the program from elsewhere still finds the file; ConfigureAndWatch also
            // reapplies it if it changes while running.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(processFile.DirectoryName, "LoggerConfiguration.xml")));

            //  create the data store for dynamically loaded modules
            _collectionDynamicModules = new Dictionary<string, DynamicModuleContext>();

            //  create a module loader instance specifying the configuration file (contains the definition for
            //  statically loaded modules, i.e. module instances that are created during module loader
            //  construction)
            _loader = new ModuleLoader(args[0]);

            //  now run the menu loop
            bool okToQuit = false;
            while (!okToQuit)
            {
                ShowApplicationMenu();

                string choice;
                choice = Console.ReadLine();
                // Only the exact text 9 ends the loop; any other line, including an empty one,
                // just redraws the menu.
                switch (choice)
                {
                    case "9":
                        okToQuit = true;
                        break;
                }
            }

            // Disposing releases the loader and its modules; the static field is then cleared.
            _loader.Dispose();
            _loader = null;
        }

        private static void ShowApplicationHelp()
        {
            Console.Clear();
            Console.WriteLine("--------------------------------------------------");
            Console.WriteLine("Hosting environment for NorveTia Dedalo application");
            Console.WriteLine("--------------------------------------------------");
            Console.WriteLine("\n");
            Console.WriteLine("usage: PelsaRexHostConsoleApplication <configuration file>");
            Console.WriteLine("\n");
            Console.WriteLine("where:");
            Console.WriteLine("\t<configuration file>\tfull path name of configuration file");
            Console.WriteLine("\n\nPress any key to exit.");
            // Waits for a line so the usage text stays visible before Main returns.
            Console.ReadLine();
        }

        private static void ShowApplicationMenu()
        {
            Console.Clear();
            Console.WriteLine("-------");
            Console.WriteLine("M E N U");
            Console.WriteLine("-------");
            Console.WriteLine("\n");
            Console.WriteLine("[9] Quit");
            Console.WriteLine("\n\nEnter your choice followed by ENTER");
        }

        #endregion
    }
}
