using System;

using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Represents connector item for connect two items in chain
/// </summary>
public class CChainConnector : MonoBehaviour
{
    /// <summary>
    /// Which fileter type selected
    /// </summary>
    public enum FilterModeType
    {
        Any,
        AnyInFilter,
        AnyNotInFilter
    };

    /// <summary>
    /// Defines connector filter type
    /// </summary>
    public enum FilterEntryType
    {
        Item,
        Object
    }

    /// <summary>
    /// Defines connector filter entry
    /// </summary>
    [Serializable]
    public class FilterEntry
    {
        public FilterEntryType EntryType;

        public CChainItem ItemObject;
        public string ItemUid = string.Empty;
    }

    public FilterModeType FilterMode;

    public List<FilterEntry> Filter = new List<FilterEntry>();

    private CChainItem m_host;

    /// <summary>
    /// Set item which host connector
    /// </summary>
    /// <param name="host">Host item</param>
    public void SetHost(CChainItem host)
    {
        m_host = host;
    }

    /// <summary>
    /// Current host item
    /// </summary>
    public CChainItem Host { get { return m_host; } }

    /// <summary>
    /// Return true if connection accepted
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool CanConnect(CChainItem item)
    {
        // True when the item matches any entry. Object entries match by reference, Item entries by
        // ItemUid. An empty ItemUid never matches.
        Func<bool> checker = () =>
        {
            bool inFilter = false;

            foreach (var filter in Filter)
            {
                if (filter.EntryType == FilterEntryType.Object) // проверка по фильтру объектов
                {
                    // The assignment records this entry's result, and the loop stops at the first
                    // match.
                    if (inFilter = item == filter.ItemObject)
                    {
                        break;
                    }
                }
                else // проверка по фильтру идентификаторов
                {
                    bool entryMarked = item.ItemUid == filter.ItemUid && !string.IsNullOrEmpty(item.ItemUid);

                    inFilter = entryMarked;

                    if (entryMarked)
                    {
                        break;
                    }
                }
            }

            return inFilter;
        };

        // Any mode accepts every item before the additional filter runs.
        bool result = true;

        switch (FilterMode)
        {
            case FilterModeType.AnyInFilter:
                result = checker();
                break;

            case FilterModeType.AnyNotInFilter:
                result = !checker();
                break;
        }

        if (result)
        {
            //additional filter
            Action<Func<CChainItem, CChainItem, bool>> action = (f) => result = f(Host, item);

            // With no receiver, result stays as the filter mode left it.
            SendMessage("AdditionalChainFilter", action, SendMessageOptions.DontRequireReceiver);
        }

        return result;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        Gizmos.DrawWireSphere(transform.position, 15.0f);
    }
}
