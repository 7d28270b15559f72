/*
 * Stand-in for the instrument program's executable: it takes the file that the driver opens for
 * editing, says which file it was given, and exits without changing it.
 */
using System;
using System.IO;

namespace iQ5
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: iQ5.exe <existing run or results file>");
                return 1;
            }
            Console.WriteLine("Opened " + args[0]);
            return 0;
        }
    }
}
