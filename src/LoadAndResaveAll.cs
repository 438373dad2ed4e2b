/*
 * If runOnStart is set, walks the file list from SaveSystem in order, loading each file, waiting
 * waitTimeBetweenSave seconds of scaled time, then saving it back under the same name. counter is
 * a field, so a restarted coroutine resumes at the next unsaved file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadAndResaveAll : MonoBehaviour
{
    [SerializeField]
    private bool runOnStart;

    [SerializeField]
    private float waitTimeBetweenSave = 10.0f;

    List<SaveSystem.SaveFile> filesList;
    private int counter;

    void Start()
    {
        if (runOnStart)
        {
            filesList = SaveSystem.Instance.ReturnFileList();

            StartCoroutine(LoadAndSave());
        }
    }

    IEnumerator LoadAndSave()
    {
        // The two-second delay is skipped when counter is above zero, so only a fresh run waits
        // before its first load.
        if (counter == 0) yield return new WaitForSeconds(2);

        while (counter < filesList.Count)
        {
            SaveSystem.Instance.LoadGameSession(filesList[counter].fileName);
            Debug.Log($"Loaded: {filesList[counter].fileName} {counter} / {filesList.Count}");

            yield return new WaitForSeconds(waitTimeBetweenSave);

            SaveSystem.Instance.SaveGameSession(filesList[counter].fileName, true);
            Debug.Log($"Saved: {filesList[counter].fileName}");

            counter += 1;
        }
    }
}
