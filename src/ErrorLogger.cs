/*
 * Creates the log handler on Start and stops it when this component is destroyed.
 */
using UnityEngine;

public class ErrorLogger : MonoBehaviour
{
	ErrorLogHandler myFileLogHandler;
	
	void Start ()
	{
		myFileLogHandler = new ErrorLogHandler ();
	}

	void OnDestroy()
	{
		myFileLogHandler?.Stop ();
	}
}
