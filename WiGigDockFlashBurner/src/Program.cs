/*
 * Entry point that parses the arguments, validates them and runs the burn inside a using block so
 * the handler is disposed. It maps the outcome to exit code 0 for success or 1 for any failure.
 */
using CommandLine;
using System;

namespace WiGigDockFlashBurner
{
    class Program
    {
        static int Main(string[] inputArgs)
        {
            // The cast gives null when parsing fails or help was requested, and the parser has
            // already printed its own text in that case.
            var args = (Parser.Default.ParseArguments<ArgumentsInfo>(inputArgs) as Parsed<ArgumentsInfo>)?.Value;
            
            if (args == null)
            {
                return 1; // Wrong incoming parameters
            }

            try
            {
                using (var handler = new MainHandler(args))
                {
                    if (!handler.Validate())
                    {
                        Console.WriteLine("Can't start dock burning process. Reason:");
                        Console.WriteLine();
                        foreach (var message in handler.ValidationErrors)
                        {
                            Console.WriteLine("\t" + message);
                        }

                        return 1; // Wrong incoming parameters
                    }

                    handler.Run();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                return 1; // Runtime error
            }
            // Reached only after the using block has disposed the handler, so the session is
            // closed and the temporary copy deleted first; an exception from Dispose is caught
            // above and returns 1.
            Console.WriteLine("Dock burning process has finished successfully !!!");
            
            
            return 0; // Flash burned successfully
        }
    }
}
