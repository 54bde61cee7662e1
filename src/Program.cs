/*
 * Reads the board size and pattern database file name from the command line, prints usage to
 * standard error, then passes each standard-input line to a GTP engine, which answers on its own
 * worker thread.
 */
using System;


namespace FusekiBot
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both arguments are needed to override these defaults; with fewer, the size stays 19
            // and the file name null.
            int bsize = 19;
            string fileName = null;

            // Check if boardsize and filname is set.
            if(args.Length >= 2)
            {
                bsize = int.Parse(args[0]);
                fileName = args[1];
            }

            Console.Error.WriteLine("Usage:");
            Console.Error.WriteLine("FusekiBot.exe [boardsize] [filename]");
            Console.Error.WriteLine("");
            Console.Error.WriteLine("Example:");
            Console.Error.WriteLine("FusekiBot.exe");
            Console.Error.WriteLine("FusekiBot.exe 19 Patterns.db");
           
        
            try
            {
                GtpEngine engine = new GtpEngine(fileName, bsize);

                string input;

                // ReadLine returns null at end of input, ending the loop; lines are only queued
                // here.
                while ((input = Console.ReadLine()) != null)
                {
                    if(input != null)
                        engine.AddCommand(input);
                }
            }
            catch(Exception ex)
            {
                Console.Error.WriteLine("An error occurred: " + ex.Message);
            }
        }
    }
}
