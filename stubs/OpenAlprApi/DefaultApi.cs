/*
 * Stand-in for the OpenALPR cloud client's Api.DefaultApi. The cloud service can't be had, so
 * RecognizeFile reads the plates itself: it hands the image to tesseract (Debian's tesseract-ocr)
 * and takes each text line of 2 to 8 letters and digits as a plate, with tesseract's mean word
 * confidence and the four corners of the line's box. Nothing goes to a network; the key, country
 * and options are accepted as the cloud client takes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using OpenAlprApi.Client;
using OpenAlprApi.Model;

namespace OpenAlprApi.Api
{
    public class DefaultApi
    {
        public Configuration Configuration { get; }

        public DefaultApi(Configuration configuration) => Configuration = configuration ?? Configuration.Default;

        public DefaultApi(string basePath) => Configuration = new Configuration { BasePath = basePath };

        public InlineResponse200 RecognizeFile(Stream image, string secretKey, string country, int? recognizeVehicle,
            string state, int? returnImage, int? topn, string prewarp)
        {
            var psi = new ProcessStartInfo(Configuration.BasePath, "stdin stdout tsv")
            {
                UseShellExecute = false, RedirectStandardInput = true,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["OMP_THREAD_LIMIT"] = "1"; // tesseract's threads only spin on a busy machine
            string tsv, err;
            using (var p = Process.Start(psi))
            {
                var errTask = p.StandardError.ReadToEndAsync();
                var outTask = p.StandardOutput.ReadToEndAsync();
                try { image.CopyTo(p.StandardInput.BaseStream); p.StandardInput.Close(); }
                catch (IOException) { } // tesseract stops reading input it cannot decode
                tsv = outTask.Result;
                err = errTask.Result;
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception($"tesseract failed ({p.ExitCode}): {err.Trim()}");
            }
            // TSV columns: level page block par line word left top width height conf text; level 5 is a word.
            var words = tsv.Split('\n').Skip(1).Select(l => l.Split('\t'))
                .Where(c => c.Length == 12 && c[0] == "5" && c[11].Trim().Length > 0);
            var plates = new List<PlateDetails>();
            foreach (var line in words.GroupBy(c => $"{c[2]}.{c[3]}.{c[4]}"))
            {
                var text = Regex.Replace(string.Concat(line.Select(c => c[11])).ToUpperInvariant(), "[^A-Z0-9]", "");
                if (text.Length < 2 || text.Length > 8)
                    continue;
                int Col(string[] c, int i) => int.Parse(c[i], CultureInfo.InvariantCulture);
                int l = line.Min(c => Col(c, 6)), t = line.Min(c => Col(c, 7));
                int r = line.Max(c => Col(c, 6) + Col(c, 8)), b = line.Max(c => Col(c, 7) + Col(c, 9));
                plates.Add(new PlateDetails
                {
                    Plate = text,
                    Confidence = Math.Round(line.Average(c => decimal.Parse(c[10], CultureInfo.InvariantCulture)), 2),
                    Coordinates = new List<Coordinate>
                    {
                        new Coordinate { X = l, Y = t }, new Coordinate { X = r, Y = t },
                        new Coordinate { X = r, Y = b }, new Coordinate { X = l, Y = b }
                    }
                });
            }
            return new InlineResponse200 { Results = plates.OrderByDescending(p => p.Confidence).ToList() };
        }
    }
}
