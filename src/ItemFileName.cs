/*
 * Shows one save entry's file name and last-save text; clicking it copies the shown file name into
 * a shared input field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemFileName : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI fileName;
    [SerializeField]
    private TextMeshProUGUI lastSave;
    [SerializeField]
    private TMP_InputField fileNameOutput;

    public void SetValues(string _fileName, string _lastSave)
    {
        fileName.text = _fileName;
        lastSave.text = _lastSave;
    }

    public void OnClick()
    {
        fileNameOutput.text = fileName.text;
    }
}
