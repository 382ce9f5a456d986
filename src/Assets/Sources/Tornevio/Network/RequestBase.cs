/*
 * Builds and sends an HTTP request from a base URL, optional credentials and a list of parameters,
 * and turns the reply body into a Response. Parameters marked Get are URL-escaped into the query
 * string by RequestUrl, and Post parameters become a form-urlencoded body written by
 * PreparePostData. CreateRequest assembles the WebRequest, and then either the blocking
 * GetResponse or the asynchronous overload runs it. Both pass the reply through CreateResponse,
 * and an exception while getting or reading the reply becomes an error Response that carries its
 * message.
 */
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Tornevio.Threading;

namespace Tornevio.Network
{
    public class RequestBase
    {      
        private class RequestParameter
        {
            public string                   Key;
            public string                   Value;
            public RequestParameterMethod   Method;

            public RequestParameter(string key, string value, RequestParameterMethod method)
            {
                this.Key   = key;
                this.Value = value;
                this.Method = method;
            }
        }

        private class AsyncStateParam
        {
            public WebRequest       Request;
            public RequestAsyncState   State;

            public AsyncStateParam(WebRequest request, RequestAsyncState state)
            {
                this.Request = request;
                this.State   = state;
            }
        }

        public System.Func<byte[], WebResponse, Response>       CreateResponseFunc;
        private System.Action<WebRequest>                       m_prepareWebRequest;
        private string                                          m_baseUrl;
        private NetworkCredential                               m_credentials;
        private List<RequestParameter>                          m_parameters = new List<RequestParameter>();

        public RequestBase(string url) : this(url, string.Empty, string.Empty)
        {
        }

        public RequestBase(string url, string user, string password) 
        {
            m_baseUrl = url;
            // Credentials are attached only when the user or the password is non-empty; otherwise
            // m_credentials stays null and CreateRequest leaves request.Credentials untouched.
            m_credentials = string.IsNullOrEmpty(user) && string.IsNullOrEmpty(password) ? null : new NetworkCredential(user, password);
        }

        /// <summary>
        /// Shared by all instances and registered with ServicePointManager once, guarded by the
        /// null check, so it applies process-wide to later HTTPS requests.
        /// </summary>
        private static RemoteCertificateValidationCallback   m_callback = null;

        public event System.Action<WebRequest> OnPrepareWebRequest
        {
            add   {  m_prepareWebRequest += value; }
            remove{  m_prepareWebRequest -= value; }
        }

        private static void CheckCertificateCallback()
        {
            if(m_callback == null)
            {
                m_callback = (sender, certificate, chain, sslPolicyErrors) =>
                {
                    // Accepts a server certificate only when the platform reported no SSL policy
                    // errors.
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
                ServicePointManager.ServerCertificateValidationCallback += m_callback;
            }
        }

        public void AddParameter(string key, string value, RequestParameterMethod method = RequestParameterMethod.Get)
        {
            m_parameters.Add(new RequestParameter(key, value, method));
        }

        private List<string> PrepareParameters(RequestParameterMethod method)
        {
            // Only the values are URL-escaped; the keys go into the key=value pairs as given.
            return FUtils.Map(
                FUtils.Filter(m_parameters, p => p.Method == method),
                (p) => Logs.Fmt("{0}={1}", p.Key, UnityEngine.WWW.EscapeURL(p.Value)));
        }

        public string BaseUrl
        {
            get { return m_baseUrl; }
        }

        public string RequestUrl
        {
            get { 

                var getParams = PrepareParameters(RequestParameterMethod.Get);
                // With no Get parameters the base URL is returned unchanged; otherwise the pairs
                // are joined with & after a ?, as in base?a=1&b=2.
                var fullUrl = getParams.Count > 0 ? Logs.Fmt("{0}?{1}", BaseUrl, string.Join("&", getParams.ToArray())) : BaseUrl;

                return fullUrl;
            }
        }

        private Response CreateResponse(WebResponse webResponse, RequestAsyncState state)
        {
            Response response = null;

            // ContentLength can be -1 when the server sends no length, so TotalBytes is not always
            // a usable total.
            state.TotalBytes = webResponse.ContentLength;

            using (var stream = webResponse.GetResponseStream())
            {
                using(var memStream = new System.IO.MemoryStream())
                {
                    // IsProcessed turns true as the body starts being read, and ReadBytes then
                    // grows with each chunk, so a caller holding the same state can watch
                    // progress.
                    state.IsProcessed = true;

                    var buff = new byte[1024];
                    int bytesRead = 0;

                    while((bytesRead = stream.Read(buff, 0, buff.Length)) > 0)
                    {
                        memStream.Write(buff, 0, bytesRead);
                        state.ReadBytes += bytesRead;
                    }

                    var resultBytes = new byte[memStream.Length];
                    // GetBuffer can be longer than the data written, so only Length bytes are
                    // copied.
                    System.Array.Copy(memStream.GetBuffer(), resultBytes, memStream.Length);

                    // When CreateResponseFunc is set, it replaces the default Response, so a
                    // caller can also use the raw WebResponse, such as its headers.
                    if(CreateResponseFunc == null)
                    {
                        response = new Response(resultBytes);                        
                    }
                    else
                    {
                        response = CreateResponseFunc(resultBytes, webResponse);
                    }
                }
            }

            return response;
        }
            
        private IEnumerator MakeResponseAsync(System.IAsyncResult asyncRes)
        {
            var param = (AsyncStateParam)asyncRes.AsyncState;               
            var request = param.Request;
            var state   = param.State;
            
            Response resultResponse = null;

            try
            {
                using(var webResponse = request.EndGetResponse(asyncRes))
                {
                    // A caller may pass a null state, so a throwaway one is made and
                    // CreateResponse always has somewhere to write progress.
                    resultResponse = CreateResponse(webResponse, (state == null ? new RequestAsyncState() : state));
                }
            }
            catch(System.Exception err)
            {
                resultResponse = new Response(err.Message);
            }

            // The iterator yields exactly one value, the finished Response or an error Response.
            yield return resultResponse;
        }

        private WebRequest CreateRequest()
        {
            var fullUrl = RequestUrl.TrimStart();

            if(fullUrl.StartsWith("https:"))
            {
                CheckCertificateCallback();
            }

            // The URL is built again from RequestUrl here; the trimmed copy above is used only for
            // the https check.
            var request = WebRequest.Create(RequestUrl);

            // The post body is written before the credentials and the OnPrepareWebRequest handlers
            // are applied, so the handlers see the method and content type already set.
            PreparePostData(request);

            if(m_credentials != null)
            {
                request.Credentials = m_credentials;
            }

            if(m_prepareWebRequest != null)
            {
                m_prepareWebRequest(request);
            }

            return request;
        }

        private void PreparePostData(WebRequest request)
        {
            var postParams = PrepareParameters(RequestParameterMethod.Post);

            if(postParams.Count > 0)
            {
                var postData = string.Join("&", postParams.ToArray());     
                var bytes = Encoding.UTF8.GetBytes(postData);

                request.Method        = WebRequestMethods.Http.Post;
                request.ContentType   = "application/x-www-form-urlencoded";
                request.ContentLength = bytes.Length;

                using(var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public IAsyncOpBase<Response> GetResponse(RequestAsyncState state)
        {
            // getResult.Run is handed to BeginGetResponse as the completion callback, and the
            // AsyncStateParam carries the request and progress state to MakeResponseAsync, which
            // ends the call.
            var getResult = Singleton<Async>.Instance.Create<System.IAsyncResult, Response>((asyncRes) => MakeResponseAsync(asyncRes));
            var request = CreateRequest();

            request.BeginGetResponse(getResult.Run, new AsyncStateParam(request, state));

            return getResult;
        }

        public Response GetResponse()
        {
            // CreateRequest runs outside the try, so an exception while writing the post body
            // propagates, while failures in getting or reading the reply become an error Response.
            var request = CreateRequest();
            Response response = null;

            try
            {
                using(var webResponse = request.GetResponse())
                {
                    response = CreateResponse(webResponse, new RequestAsyncState());
                }
            }
            catch(System.Exception err)
            {
                response = new Response(err.Message);
            }

            return response;
        }
    }
}
