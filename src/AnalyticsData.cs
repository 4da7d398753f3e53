/// <summary>
/// Holds one analytics event as a name paired with an untyped value.
/// </summary>
public class AnalyticsData 
{
    public string name;
    public object value;

    public AnalyticsData(string eventName, object eventValue)
    {
        name = eventName;
        value = eventValue;
    }
}
