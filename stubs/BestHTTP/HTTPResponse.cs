// Replacement for BestHTTP: the answer to a request (any HTTP status, 4xx and 5xx included).
using System.Text;

namespace BestHTTP
{
    public sealed class HTTPResponse
    {
        private readonly byte[] _data;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            _data = data;
        }

        public int StatusCode { get; private set; }

        public string DataAsText
        {
            get { return Encoding.UTF8.GetString(_data); }
        }
    }
}
