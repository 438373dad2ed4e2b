using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "LastSavesSO", menuName = "Factory/LastSavesData")]
public class LastSavesSO : ScriptableObject
{
    [SerializeField]
    public List<LevelSave> savesData;

    public void add(string filename)
    {
        savesData.Add(new LevelSave(filename));
    }

    public string getMostRecent(int past = 0)
    {
        // Sorts oldest first in place; the int cast of the difference can overflow for far-apart
        // times.
        savesData.Sort((a, b) => (int)(a.UnixTimeSaved - b.UnixTimeSaved));

        var c = savesData.Count;

        if (past < 0) past = 0;
        // No saves, no file name.
        if (c == 0) return null;

        // Wraps past around the count, so past equal to Count returns the newest again.
        past %= c;

        // past 0 returns the newest entry, past 1 the one before it.
        return savesData[c - past - 1].SaveFileName;
    }
}
