/*
 * Command-line example that converts one source file into ELVAZO import files in TARGETDIR, using
 * the given layout file and system name, and prints the full path of each file the converter
 * returns.
 */
using System;
using System.IO;
using ELVAZO.NetworkClient.GalsaVan;

namespace ELVAZO.NetworkClient.Examples
{
    /// <summary>
    /// Beispiel: ConvertFile.exe LAYOUTFILE SOURCEFILE TARGETDIR SYSTEM
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Aufruf: ConvertFile.exe LAYOUTFILE SOURCEFILE TARGETDIR SYSTEM");
                // Exit code 2 marks a wrong number of arguments and stops before args is indexed.
                Environment.Exit(2);
            }

            string[] importFiles = ElvazoPlusFileConverter.ConvertFile(File.ReadAllLines(args[0]), args[1], args[2], args[3], DateTime.Now);

            foreach (string importFile in importFiles)
            {
                Console.WriteLine(Path.Combine(args[2], importFile));
            }
        }
    }
}
