/*
 * Holds either a reply body or an error message; a non-empty message marks it as an error.
 */
using System;

namespace Tornevio.Network
{
    public class Response
    {
        private byte[]  m_bytes;
        private string  m_error;

        public Response(byte[] bytes)
        {
            this.m_bytes = bytes;
            this.m_error = string.Empty;
        }

        public Response(string error)
        {
            this.m_bytes = null;
            this.m_error = error;
        }

        public bool IsError
        {
            get { return !string.IsNullOrEmpty(m_error); }
        }

        public byte[] Bytes
        {
            get    
            { 
                // Reading Bytes on an error response throws, so check IsError first; a response
                // built from an empty error message counts as success and returns null bytes.
                if(IsError)
                {
                    throw new InvalidOperationException(Logs.Fmt("Response is invalid: {0}", m_error));
                }
            
                return m_bytes; 
            }
        }

        public string Error
        {
            get { return m_error; }
        }
    }
}
