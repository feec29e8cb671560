/*
 * Reads the number plate in the image file named on the command line through OpenAlprApiProvider
 * and prints the plate, its confidence and box, or the error.
 * Usage: mono AnprExample.exe plate.jpg
 */
using System;
using ANPRLib;

namespace AnprExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: AnprExample <image file>");
                return 2;
            }
            AnprResult result;
            try
            {
                result = new OpenAlprApiProvider().RecognizeAsync(args[0]).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // A file that cannot be opened throws from the provider.
                Console.WriteLine($"Error: {e.Message}");
                return 1;
            }
            if (!string.IsNullOrEmpty(result.Error))
            {
                Console.WriteLine(result.Error);
                return 1;
            }
            Console.WriteLine($"Plate: {result.PlateNumber}, Confidence: {result.Confidence}, Box: {string.Join(" ", result.Coordinates)}");
            return 0;
        }
    }
}
