/*
 * Logs a fixed prefix plus the configured message through MagicDebug when activated or
 * deactivated, at the severity that logType selects.
 */
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu ("Activable/DebugLogActivable")]
public class DebugLogActivable : Activable
{
	public string message;
	public LogType logType = LogType.Log;
	/// <summary>
	/// The two prefixes tell activate and deactivate logs apart; the message is appended unchanged,
	/// so a null message logs just the prefix.
	/// </summary>
	const string activateMSG = "DebugLogActivable Activate : ";
	const string deactivateMSG = "DebugLogActivable Deactivate : ";

	public override void Activate ()
	{
		switch (logType) {
		case LogType.Assert:
			MagicDebug.DebugLogAssertion (activateMSG + message);
			break;
		// Exception has no separate MagicDebug call here and is logged the same way as Error.
		case LogType.Error:
		case LogType.Exception:
			MagicDebug.DebugLogError (activateMSG + message);
			break;
		case LogType.Log:
			MagicDebug.DebugLog (activateMSG + message);
			break;
		case LogType.Warning:
			MagicDebug.DebugLogWarning (activateMSG + message);
			break;
		}
	}

	public override void Deactivate ()
	{
		switch (logType) {
		case LogType.Assert:
			MagicDebug.DebugLogAssertion (deactivateMSG + message);
			break;
		case LogType.Error:
		case LogType.Exception:
			MagicDebug.DebugLogError (deactivateMSG + message);
			break;
		case LogType.Log:
			MagicDebug.DebugLog (deactivateMSG + message);
			break;
		case LogType.Warning:
			MagicDebug.DebugLogWarning (deactivateMSG + message);
			break;
		}
	}
}
