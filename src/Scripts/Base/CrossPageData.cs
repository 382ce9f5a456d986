/*
 * Holds named objects in one static dictionary for the process lifetime, so a value set on one
 * page can be read on the next.
 */
using System.Collections.Generic;

public class CrossPageData
{
    private static Dictionary<string, object> m_data = new Dictionary<string, object>();

    public static bool HasData(string dataName)
    {
        return m_data.ContainsKey(dataName);
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException; check HasData first.
    /// </summary>
    public static object GetData(string dataName)
    {
        return m_data[dataName];
    }

    /// <summary>
    /// Overwrites any value already stored under the name.
    /// </summary>
    public static void SetData(string dataName, object value)
    {
        m_data[dataName] = value;
    }


    public static void RemoveData(string dataName)
    {
        if (m_data.ContainsKey(dataName))
        {
            m_data.Remove(dataName);
        }
    }
}
