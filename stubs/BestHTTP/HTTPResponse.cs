// Stands in for the BestHTTP library's HTTPResponse: the status and the whole body of a finished request.
using System.Text;

namespace BestHTTP
{
  public class HTTPResponse
  {
    private readonly int _statusCode;
    private string _dataAsText;

    internal HTTPResponse(int statusCode, byte[] data)
    {
      _statusCode = statusCode;
      Data = data;
    }

    public byte[] Data { get; private set; }

    public bool IsSuccess
    {
      get { return _statusCode >= 200 && _statusCode < 300; }
    }

    public string DataAsText
    {
      get
      {
        if (_dataAsText == null && Data != null)
        {
          _dataAsText = Encoding.UTF8.GetString(Data);
        }
        return _dataAsText;
      }
    }
  }
}
