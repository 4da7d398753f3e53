/*
 * Makes itself Unity's log handler on construction, passing every message on to the earlier
 * handler and also writing each formatted message to a text file beside the data folder. Error,
 * assert and exception messages are sorted into categories under the active scene's name and
 * collected in data. Stop writes that collection as JSON in editor or development builds, closes
 * the file and restores the earlier handler. The constructor must run before logging, and Stop
 * must come after it, because Stop closes the writer that both log methods use.
 */
using System;
using UnityEngine;
using System.IO;
using Magic.Helpers;
using UnityEngine.SceneManagement;

public class ErrorLogHandler : ILogHandler
{
	/// <summary>
	/// Prefixes a caller can put at the start of a message to pick its category; LogFormat checks
	/// them before any keyword matching.
	/// </summary>
	public const string ErrorMarkupFx    = "!#F!";
	public const string ErrorMarkupSound = "!#S!";
	public const string ErrorMarkupAnim  = "!#A!";
	public const string ErrorMarkupBundle  = "!#B!";

	/// <summary>
	/// Read during field initialization, before the constructor replaces
	/// Debug.unityLogger.logHandler, so it holds the earlier handler; every call is forwarded to it
	/// and Stop puts it back.
	/// </summary>
	ILogHandler m_DefaultLogHandler = Debug.unityLogger.logHandler;
	FileStream  m_FileStream        = null;
	StreamWriter m_StreamWriter     = null;

	public ErrorData data;

	public ErrorLogHandler()
	{
		string path  = Application.dataPath + "/../debugLog.txt";
		m_FileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
		m_StreamWriter = new StreamWriter(m_FileStream);
		
		data            = new ErrorData();
		
		// From here on, Debug log calls arrive at LogFormat or LogException.
		Debug.unityLogger.logHandler = this;
		Application.logMessageReceived += HandleLog;
	}
	
	public void AddError(string scene, string error, ErrorLog logType)
	{
		if (!data.TryGetValue(scene, out ErrorDataLog log))
		{
			log = new ErrorDataLog();
		}

		log.AddError(logType, error);
		// Storing back inserts a newly created log; for an existing scene it rewrites the same
		// key.
		data[scene] = log;
	}

	void HandleLog(string logString, string stackTrace, LogType logType)
	{
	}

	public void Stop()
	{
		// JSON is written only in the editor or development builds; closing the file and restoring
		// the handler happen in every build.
		if (Application.isEditor || Debug.isDebugBuild)
		{
			var path = Application.dataPath + "/../ErrorList.json";
			using (var writer = new StreamWriter(path, false))
			{
				var temp = JsonUtility.ToJson(data);
				writer.Write(temp);
			}
		}
			
		m_StreamWriter.Close();
		m_StreamWriter.Dispose();
		
		m_FileStream.Close();
		m_FileStream.Dispose();
		
		Debug.unityLogger.logHandler = m_DefaultLogHandler;
		Application.logMessageReceived -= HandleLog;
	}
	
	public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
	{
		string param = string.Format (format, args);
		if (logType == LogType.Assert || logType == LogType.Error || logType == LogType.Exception)
		{
			var scene = SceneManager.GetActiveScene().name;
			// The first matching prefix wins, in the order anim, fx, sound, bundle. Without a
			// prefix, keywords decide: "Anim bus failed" lowercases to text containing "bus", so
			// it goes to Sound because sound and bus are checked before anim.
			if (param.StartsWith(ErrorMarkupAnim))
			{
				AddError(scene, param, ErrorLog.Anim);
			}
			else if (param.StartsWith(ErrorMarkupFx))
			{
				AddError(scene, param, ErrorLog.Fx);
			}
			else if (param.StartsWith(ErrorMarkupSound))
			{
				AddError(scene, param, ErrorLog.Sound);
			}
			else if (param.StartsWith(ErrorMarkupBundle))
			{
				AddError(scene, param, ErrorLog.Bundle);
			}
			else
			{
				var temp = param.ToLower();
				if (temp.Contains("sound") || temp.Contains("bus"))
				{
					AddError(scene, param, ErrorLog.Sound);
				}
				else if (temp.Contains("anim"))
				{
					AddError(scene, param, ErrorLog.Anim);
				}
				else
				{
					AddError(scene, param, ErrorLog.Other);
				}
			}
			
			m_DefaultLogHandler.LogFormat (logType, context, format, args);
		}
		else
		{
			m_DefaultLogHandler.LogFormat (logType, context, format, args);
		}
		
		// Every message of every log type is written to the file, not only errors.
		m_StreamWriter.WriteLine (param);
	}
	
	public void LogException(Exception exception, UnityEngine.Object context)
	{
		var scene = SceneManager.GetActiveScene().name;
		// Exceptions always go to Other, recorded by their message only.
		AddError(scene, exception.Message, ErrorLog.Other);
		
		m_StreamWriter.WriteLine(exception.Message + "\\n" + context);
		m_DefaultLogHandler.LogException (exception, context);
	}
}
