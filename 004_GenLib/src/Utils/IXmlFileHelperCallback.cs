/*
 * Lets a type run its own step once it has been loaded from XML.
 */
namespace GenLib.Utils
{
    public interface IXmlFileHelperCallback
    {
        void OnLoadedFromXml();
    }
}
