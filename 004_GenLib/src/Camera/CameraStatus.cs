/*
 * Four camera connection states; unlike WebCamStatus, it has no Disabled value.
 */
namespace GenLib.Camera
{
    public enum CameraStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Error,
        Ready = Connected,
        Pending = Connecting
    }
}
