/// <summary>
/// AccessToken is a class, so a status written by a saver is seen by every holder of that token;
/// SavePaths builds one slot's file names.
/// </summary>
public class AccessToken
{
    public AccessStatus status;
}

public struct SavePaths
{
    public string pathSave;
    public string pathTemp;
    public string pathTempComplete;

    /// <summary>
    /// With prefix "p" and index 2, pathSave is the separator followed by "p_save_game_2.gd".
    /// </summary>
    public SavePaths(string prefix, int index = 0)
    {
        pathSave =          System.IO.Path.DirectorySeparatorChar + prefix + "_save_game_" + index + ".gd";
        pathTemp =          System.IO.Path.DirectorySeparatorChar + prefix + "_TEMP_"      + index + ".gd";
        pathTempComplete =  System.IO.Path.DirectorySeparatorChar + prefix + "_CompleteSavesTemp_" + index;
    }
}
