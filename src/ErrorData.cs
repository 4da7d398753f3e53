/*
 * ErrorData maps a string key to an ErrorDataLog, which keeps separate lists for fx, bundle,
 * sound, animation and other errors. Merging another dictionary adds logs under new keys and folds
 * logs under shared keys into the existing ones. Each message goes through AddError, so the
 * per-category rules apply on every merge.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;

[Serializable]
public class ErrorData : SerializedDictionary<string, ErrorDataLog>
{
    /// <summary>
    /// A key already present gets the other log's entries merged in; a missing key receives the
    /// other dictionary's log entry as is.
    /// </summary>
    public void Add(SerializedDictionary<string, ErrorDataLog> other)
    {
        foreach (var key in other.Keys)
        {
            if (ContainsKey(key))
            {
                this[key].Add(other[key]);
            }
            else
            {
                Add(key, other[key]);
            }
        }
    }
}

[Serializable]
public class ErrorDataLog
{
    /// <summary>
    /// Each list stays null until the first error of its category arrives.
    /// </summary>
    public List<string> fxErrors;
    public List<string> bundleErrors;
    public List<string> soundErrors;
    public List<string> animErrors;
    public List<string> otherErrors;

    /// <summary>
    /// Creates the category list on first use and adds through AddUniqueList. An enum value outside
    /// the five cases throws ArgumentOutOfRangeException.
    /// </summary>
    public void AddError(ErrorLog logType, string error)
    {
        switch (logType)
        {
            case ErrorLog.Fx:
                if (fxErrors == null)
                {
                    fxErrors = new List<string>();
                }
                fxErrors.AddUniqueList(error);
                break;
            case ErrorLog.Bundle:
                if (bundleErrors == null)
                {
                    bundleErrors = new List<string>();
                }
                bundleErrors.AddUniqueList(error);
                break;
            case ErrorLog.Sound:
                if (soundErrors == null)
                {
                    soundErrors = new List<string>();
                }
                soundErrors.AddUniqueList(error);
                break;
            case ErrorLog.Anim:
                if (animErrors == null)
                {
                    animErrors = new List<string>();
                }
                animErrors.AddUniqueList(error);
                break;
            case ErrorLog.Other:
                if (otherErrors == null)
                {
                    otherErrors = new List<string>();
                }
                otherErrors.AddUniqueList(error);
                break;
            default:
                throw new ArgumentOutOfRangeException("logType", logType, null);
        }
    }

    /// <summary>
    /// Copies the other log category by category through AddError, skipping null lists; a null
    /// errorDataLog itself throws.
    /// </summary>
    public void Add(ErrorDataLog errorDataLog)
    {
        if (errorDataLog.animErrors != null)
        {
            foreach (var error in errorDataLog.animErrors)
            {
                AddError(ErrorLog.Anim, error);
            }
        }

        if (errorDataLog.bundleErrors != null)
        {
            foreach (var error in errorDataLog.bundleErrors)
            {
                AddError(ErrorLog.Bundle, error);
            }
        }

        if (errorDataLog.fxErrors != null)
        {
            foreach (var error in errorDataLog.fxErrors)
            {
                AddError(ErrorLog.Fx, error);
            }
        }

        if (errorDataLog.soundErrors != null)
        {
            foreach (var error in errorDataLog.soundErrors)
            {
                AddError(ErrorLog.Sound, error);
            }
        }

        if (errorDataLog.otherErrors != null)
        {
            foreach (var error in errorDataLog.otherErrors)
            {
                AddError(ErrorLog.Other, error);
            }
        }
    }
}
