/*
 * Decodes a successful Response body as UTF-8 text; for an error response, Response.Bytes throws.
 */
using UnityEngine;
using System.Text;

namespace Tornevio.Network
{
    public static class ResponseExtensions
    {
        public static string GetTextUTF8(this Response response)
        {
            var respBytes = response.Bytes;
            var respText = Encoding.UTF8.GetString(respBytes);

            return respText;
        }
        
    }
}
