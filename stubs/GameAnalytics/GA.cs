// Stand-in for the GameAnalytics Unity SDK (GA, GA.API.Design, GA.API.Error): events are only
// logged with UnityEngine.Debug.Log; nothing is sent anywhere.
using UnityEngine;

public static class GA
{
	public static readonly GA_API API = new GA_API();
}

public class GA_API
{
	public readonly GA_Design Design = new GA_Design();

	public readonly GA_Error Error = new GA_Error();
}

public class GA_Design
{
	public void NewEvent(string eventName)
	{
		Debug.Log("GA design event: " + eventName);
	}

	public void NewEvent(string eventName, float eventValue)
	{
		Debug.Log("GA design event: " + eventName + " = " + eventValue);
	}
}

public class GA_Error
{
	public enum SeverityType
	{
		critical,
		error,
		warning,
		info,
		debug
	}

	public void NewEvent(SeverityType severity, string message)
	{
		Debug.Log("GA error event (" + severity + "): " + message);
	}
}
