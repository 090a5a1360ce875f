// Stands in for the studio's analytics service wrapper: records the events it is sent.
using System.Collections.Generic;

public class AnalyticsWrapper
{
    public readonly List<(string Name, Dictionary<string, object> Parameters)> Events = new List<(string Name, Dictionary<string, object> Parameters)>();

    public void LogEvent(string name, Dictionary<string, object> parameters)
    {
        Events.Add((name, parameters));
    }
}
