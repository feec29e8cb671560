/*
 * Stand-in for the OpenALPR cloud client's Client.Configuration. The cloud service can't be had,
 * so BasePath names the local OCR program that reads the plates instead (Debian's tesseract-ocr).
 */
namespace OpenAlprApi.Client
{
    public class Configuration
    {
        public static Configuration Default { get; set; } = new Configuration();

        public string BasePath { get; set; } = "tesseract";
    }
}
