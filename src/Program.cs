/*
 * Runs an XSLBuilder built from the arguments; on any exception, prints its message and sets the
 * exit code to -1.
 */
using System;
namespace audXSLBuilder
{
    class Program
    {
        public static void Main(string[] args)
        {
            XSLBuilder builder = new XSLBuilder(args);
            try
            {
                builder.Run();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Environment.ExitCode = -1;
            }
        }
    }
}
