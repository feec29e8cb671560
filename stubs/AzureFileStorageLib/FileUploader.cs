// Stands in for the maker's AzureFileStorageLib: FileUploader stores a file of a record on the file store.
// Azure cannot be reached here, so the file goes to the server's file store through the given Api
// (its upload_file action), which is where the maker's server keeps the links to the stored files.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using DalvariaApi;
using Newtonsoft.Json.Linq;

namespace AzureFileStorageLib
{
    public enum LinkToDestination
    {
        WeighBridge,
    }

    public class UploadResult
    {
        public string Error { get; internal set; }

        /// <summary>
        /// True when the server refused the file, so sending it again cannot succeed.
        /// </summary>
        public bool IsCriticalError { get; internal set; }

        public string LinkIdFromServer { get; internal set; }
    }

    public class FileUploader
    {
        private readonly Api _api;
        private readonly LinkToDestination _destination;
        private readonly string _linkId;
        private readonly string _localFilePath;

        public FileUploader(Api api, LinkToDestination destination, string linkId, string localFilePath)
        {
            _api = api;
            _destination = destination;
            _linkId = linkId;
            _localFilePath = localFilePath;
        }

        public DateTime CreateDateTime { get; set; }
        public string MimeType { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }

        public UploadResult Result { get; } = new UploadResult();

        public Task UploadAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    var body = new JObject
                    {
                        ["linkID"] = _linkId,
                        ["linkTo"] = _destination.ToString(),
                        ["createDatetime"] = CreateDateTime.ToString("dd/MM/yyyy HH:mm:ss"),
                        ["mimeType"] = MimeType,
                        ["fileName"] = Path.GetFileName(_localFilePath),
                        ["category"] = Category,
                        ["description"] = Description,
                        ["content"] = Convert.ToBase64String(File.ReadAllBytes(_localFilePath)),
                    };
                    JObject answer = JObject.Parse(_api.ExecuteRaw("actions/upload_file", string.Empty, "POST", body.ToString()));
                    Result.Error = (string)answer["error"];
                    Result.IsCriticalError = !string.IsNullOrEmpty(Result.Error);
                    Result.LinkIdFromServer = (string)answer["linkID"];
                }
                catch (Exception x) when (x is IOException || x is WebException || x is ApiException || x is UnauthorizedAccessException)
                {
                    Result.Error = x.Message;
                }
            });
        }
    }
}
