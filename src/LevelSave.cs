using System;

/// <summary>
/// One entry of LastSavesSO: a save file name and when it was saved (Unix time in seconds).
/// </summary>
[Serializable]
public class LevelSave
{
    public string SaveFileName;
    public long UnixTimeSaved;

    public LevelSave(string _saveFileName)
    {
        SaveFileName = _saveFileName;
        UnixTimeSaved = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
