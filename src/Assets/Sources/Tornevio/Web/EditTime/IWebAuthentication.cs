/*
 * Static holder that forwards Authenticate to an implementation registered with SetInterface;
 * calling it before one is set throws NullReferenceException.
 */
using Tornevio;

namespace Tornevio.Web.EditTime
{
  public interface IWebAuthentication
  {
    string Authenticate(string requestUrl, string callbackUrl);
  }

  public static class WebAuthentication
  {
    private static IWebAuthentication m_interface = null;

    public static void SetInterface(IWebAuthentication itf)
    {
      m_interface = itf;
    }

    public static string Authenticate(string requestUrl, string callbackUrl)
    {
      return m_interface.Authenticate(requestUrl, callbackUrl);
    }
  }
}
