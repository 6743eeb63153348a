/*
 * Shows a key and a value in two assigned Text fields through SetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextTouple : MonoBehaviour 
{
    [SerializeField]
    private Text m_textKey;

    [SerializeField]
    private Text m_textValue;

    public void SetData(string key, string value)
    {
        m_textKey.text = key;
        m_textValue.text = value;
    }
}
