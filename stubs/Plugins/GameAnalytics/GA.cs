// Stand-in for the GameAnalytics plugin: GA.API.Business and GA.API.Design (record the events in GA.Events).
using System.Collections.Generic;

public static class GA
{
    public static readonly GA_API API = new GA_API();
    public static readonly List<string> Events = new List<string>();
}

public class GA_API
{
    public readonly GA_Business Business = new GA_Business();
    public readonly GA_Design Design = new GA_Design();
}

public class GA_Business
{
    public void NewEvent(string eventName, string currency, int amount)
    {
        GA.Events.Add("Business " + eventName + " " + currency + " " + amount);
    }
}

public class GA_Design
{
    /// <summary>
    /// Records to GA.Events only; the real plugin submits to GameAnalytics servers.
    /// </summary>
    public void NewEvent(string eventName)
    {
        GA.Events.Add("Design " + eventName);
    }
}
