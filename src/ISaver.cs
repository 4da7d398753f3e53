/*
 * Declares the calls SaveManager makes on a platform save back-end: setup with a completion
 * callback, file checks, loading, saving and deleting, temporary flags, and user and suspend
 * events.
 */
using System;

/// <summary>
/// The platform's save back-end used by SaveManager.
/// </summary>
public interface ISaver
{
    bool SaverInitComplet { get; }
    string RootSavePath { get; }
    void Init(Action callback);
    bool SaveFileExists(string filePath);
    AccessStatus LoadFromFile(string filePath);
    void SaveToFile(string filePath, AllSavedData data);
    void DeleteSaveFile(string filePath);
    void CreateTempFlag(string filePath);
    void OnUserSignIn();
    void OnUserSignOut();
    void BeginSuspendState();
    void ResumeSuspendState();
}
