/*
 * Reads plates through the OpenAlpr cloud API. Image and file inputs funnel down to the stream
 * overload: an image is saved as a JPEG, the file is opened, and the stream is sent with Country.
 * The API client is built lazily by Init and then reused. Failures come back in AnprResult.Error
 * rather than as exceptions, except for a null stream or a file that cannot be opened.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using OpenAlprApi.Api;
using OpenAlprApi.Client;
using GenLib.Utils;

namespace ANPRLib
{
    public class OpenAlprApiProvider : AnprProvider
    {
        private static readonly string LogSource = "OpenAlprApiProvider";
        private static readonly string SecretKey = "YOUR_OPENALPR_SECRET_KEY";

        private DefaultApi m_instance = null;
        private bool m_inited = false;
        public string Country { get; set; } = "au";

        /// <summary>
        /// Returns null on success or when already set up, otherwise an error message. m_inited is
        /// set only after the client is built, so a failed attempt is retried on the next call.
        /// </summary>
        public string Init()
        {
            if (m_inited)
                return null;
            try
            {
                m_instance = new DefaultApi((Configuration)null);
                m_inited = true;
            }
            catch (Exception e)
            {
                var error = $"Failed to init: {e.Message}";
                Logger.Error(LogSource, error);
                return error;
            }
            return null;
        }

        public override async Task<AnprResult> RecognizeAsync(Stream image)
        {
            if (image == null)
                throw new ArgumentNullException("image");
            var error = Init();
            if (!string.IsNullOrEmpty(error))
                return new AnprResult { Error = error };
            var secretKey = SecretKey;
            var country = Country;
            int? recognizeVehicle = null;
            string state = null;
            int? returnImage = null;
            int? topn = null;
            string prewarp = null;
            var result = new AnprResult();
            try
            {
                Logger.Info(LogSource, $"Calling RecognizeFile (country:{country})...");
                // The client call is synchronous, so it runs on a pool thread and the caller can
                // await it.
                var resp = await Task.Run(() =>
                {
                    return m_instance.RecognizeFile(
                        image, secretKey, country, recognizeVehicle, state, returnImage, topn, prewarp);
                });
                Logger.Debug(LogSource, "RecognizeFile response:\n{0}\n", resp);
                // Only the first plate in the response is used: the break stops after it, and its
                // points missing X or Y are skipped.
                if (resp?.Results?.Count > 0)
                    foreach (var pd in resp.Results)
                    {
                        result.PlateNumber = pd.Plate;
                        result.Confidence = pd.Confidence ?? 0;
                        if (pd.Coordinates != null && pd.Coordinates.Count > 0)
                            foreach (var c in pd.Coordinates)
                            {
                                if (c.X.HasValue && c.Y.HasValue)
                                    result.Coordinates.Add(new Point(c.X.Value, c.Y.Value));
                            }
                        Logger.Info(LogSource, $"Got result: {result}");
                        break;
                    }
                if (string.IsNullOrWhiteSpace(result.PlateNumber))
                    result.Error = "Unable to recognize any number plate.";
            }
            catch (Exception e)
            {
                result.Error = $"Error: {e.Message}";
            }
            // Init errors return earlier; any other error, from the API or from an empty response,
            // is logged once here.
            if (!string.IsNullOrEmpty(result.Error))
                Logger.Error(LogSource, result.Error);
            return result;
        }

        public override async Task<AnprResult> RecognizeAsync(Image image)
        {
            // Only the temp file SaveImage makes when ImagePath is empty is deleted; a file under
            // ImagePath is the kept archive.
            bool tempFile = string.IsNullOrEmpty(ImagePath);
            string filename;
            try
            {
                filename = SaveImage(image);
            }
            catch (IOException ioe)
            {
                // SaveImage has already logged the IOException.
                return new AnprResult { Error = ioe.Message };
            }
            try
            {
                return await RecognizeAsync(filename);
            }
            finally
            {
                if (tempFile)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (IOException ioe)
                    {
                        Logger.Error(LogSource, $"Failed to delete {filename}: {ioe.Message}");
                    }
                }
            }
        }

        public override async Task<AnprResult> RecognizeAsync(string filename)
        {
            // The stream stays open until the awaited call finishes and is then disposed; a
            // missing file throws from File.OpenRead and is not caught.
            using (Stream image = File.OpenRead(filename))
                return await RecognizeAsync(image);
        }
    }
}
