// Stand-in for the Prime31 Flurry plugin (FlurryAndroid): every call is kept in Records, for the
// host and tests to read, and logged.
// In the global namespace: src/ names them without "using Prime31;".
using System.Collections.Generic;

public enum FlurryCallKind { StartSession, EndSession, Event, EndTimedEvent, Error }

public class FlurryRecord
{
	public FlurryCallKind Kind;
	// The event name; the API key for StartSession, the error id for Error.
	public string Name;
	// The event's parameters (a copy; empty when none); for Error: "message" and "class".
	public Dictionary<string, string> Parameters = new Dictionary<string, string>();
	public bool Timed;

	public override string ToString()
	{
		string s = "Flurry " + Kind + " " + Name;
		foreach (KeyValuePair<string, string> p in Parameters) s += " " + p.Key + "=" + p.Value;
		return Timed ? s + " (timed)" : s;
	}
}

public static class FlurryAndroid
{
	// Host side: the calls so far, oldest first; Reset clears them.
	public static readonly List<FlurryRecord> Records = new List<FlurryRecord>();
	public static void Reset() { Records.Clear(); }

	static void Add(FlurryRecord r)
	{
		Records.Add(r);
		UnityEngine.Debug.Log(r.ToString());
	}

	// The two flags are accepted and not used.
	public static void onStartSession(string apiKey, bool option1, bool option2)
	{
		Add(new FlurryRecord { Kind = FlurryCallKind.StartSession, Name = apiKey });
	}

	public static void onEndSession() { Add(new FlurryRecord { Kind = FlurryCallKind.EndSession }); }

	public static void logEvent(string eventName, bool isTimed)
	{
		Add(new FlurryRecord { Kind = FlurryCallKind.Event, Name = eventName, Timed = isTimed });
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		Add(new FlurryRecord
		{
			Kind = FlurryCallKind.Event, Name = eventName, Timed = isTimed,
			Parameters = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>()
		});
	}

	public static void endTimedEvent(string eventName)
	{
		Add(new FlurryRecord { Kind = FlurryCallKind.EndTimedEvent, Name = eventName });
	}

	public static void onError(string errorId, string message, string errorClass)
	{
		Add(new FlurryRecord
		{
			Kind = FlurryCallKind.Error, Name = errorId,
			Parameters = new Dictionary<string, string> { { "message", message }, { "class", errorClass } }
		});
	}
}
