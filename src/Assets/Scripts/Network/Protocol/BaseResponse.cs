/*
 * Generic envelope pairing a ResponseStatus with typed content. WebRequestManager treats a nonzero
 * error as a failed request.
 */
namespace Assets.Scripts.Network.Protocol
{
    public class BaseResponse<T>
    {
        public ResponseStatus status;
        public T content;
    }

    public class ResponseStatus
    {
        public int error;
        public string message;
    }
}
