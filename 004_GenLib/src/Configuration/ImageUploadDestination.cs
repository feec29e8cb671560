/*
 * Names the two destinations that captured images can be uploaded to.
 */
namespace GenLib.Configuration
{
    public enum ImageUploadDestination
    {
        DalvariaServer,
        AzureFileStorageService
    }
}
