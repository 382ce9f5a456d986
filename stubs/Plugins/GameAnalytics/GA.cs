// Stand-in for the GameAnalytics plugin: GA.API.Business (records the business events).
using System.Collections.Generic;

public static class GA
{
    public static readonly GA_API API = new GA_API();
}

public class GA_API
{
    public readonly GA_Business Business = new GA_Business();
}

public class GA_Business
{
    public static readonly List<string> Events = new List<string>();

    public void NewEvent(string eventName, string currency, int amount)
    {
        Events.Add(eventName + " " + currency + " " + amount);
    }
}
