/*
 * Parses a query string of the form a=1&b=x=y into a dictionary, splitting each entry only at its
 * first '='. For example, "a=1&b=x=y&c" gives a→"1" and b→"x=y", and skips c with a warning. A
 * repeated name keeps its first value, and an empty input yields an empty dictionary after one
 * warning.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Tornevio.Web
{
  public static class WebUtils
  {
    public static Dictionary<string, string> ParseGetParameters(string parametersString)
    {
      var result = new Dictionary<string, string>();

      foreach (var entry in parametersString.Split('&'))
      {
        var keyValuePair = entry.Split(new[] { '=' }, 2);
        if (keyValuePair.Length != 2)
        {
          Debug.LogWarning(Logs.Fmt("Incorrect GET parameter entry '{0}'", entry));
          continue;
        }

        var parameterName = keyValuePair[0];
        var parameterValue = keyValuePair[1];

        if (result.ContainsKey(parameterName))
        {
          Debug.LogWarning(Logs.Fmt("Dublicated parameter entry '{0}' - exists with value '{1}'", parameterName, result[parameterName]));
        }
        else
        {
          result.Add(parameterName, parameterValue);
        }
      }
      return result;
    }
  }
}
