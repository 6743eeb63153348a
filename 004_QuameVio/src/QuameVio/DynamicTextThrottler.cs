/*
 * Keeps UI Text readable under canvas scaling: on a timer and on each text change, best fit is
 * switched on, a coroutine on the Text waits one frame, then the best-fit size divided by the
 * outermost canvas's scale factor becomes the fixed fontSize and best fit is switched off. The
 * extension methods do the work, so any Text can use them without this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuameVio
{
  public class DynamicTextThrottler : MonoBehaviour
  {

    public float updateFrequency;
    private Text myText;
    /// <summary>
    /// Starting above zero makes the first Update rescale at once.
    /// </summary>
    float nextCheck = 1;

    void Awake()
    {
      myText = GetComponent<Text>();
    }


    // Update is called once per frame
    void Update()
    {
      // nextCheck climbs from -updateFrequency by frame time, so 0.5 rescales about every half
      // second; with 0 it never climbs and only the first frame rescales.
      if (updateFrequency > 0)
      {
        nextCheck += Time.deltaTime;
      }

      if (nextCheck > 0)
      {
        UpdateTextScale();
        nextCheck = -updateFrequency;
      }
    }

    public void UpdateText(string text)
    {
      if (myText == null) { return; }
      myText.text = text;
      UpdateTextScale();
    }

    public void UpdateTextScale()
    {
      myText.UpdateTextScale();
    }
  }

  public static class DynamicTextScaleExtentions
  {
    public static void UpdateText(this Text myText, string text)
    {
      if (myText == null) { return; }
      myText.text = text;
      UpdateTextScale(myText);
    }

    public static void ApplyBestFit(this UnityEngine.UI.Text text)
    {
      if (text == null) { return; }

      float canvasScaleFactor = 1;

      Canvas highestCanvas = text.GetHighestCanvas();
      if (highestCanvas != null)
      {
        // Example: a scaleFactor of 2 and a best-fit size of 40 give a fontSize of 20.
        canvasScaleFactor = (1.0f / highestCanvas.scaleFactor);
      }

      text.fontSize = Mathf.RoundToInt(text.cachedTextGenerator.fontSizeUsedForBestFit * canvasScaleFactor);
    }
    public static Canvas GetHighestCanvas<T>(this T component) where T : Component
    {
      if (component == null) { return null; }
      //find all the canvases above this component
      var canvasList = component.GetComponentsInParent<Canvas>();

      //get the one highest in the object
      if (canvasList != null && canvasList.Length > 0)
      {
        // GetComponentsInParent lists from the object upward, so the last entry is the outermost
        // canvas.
        return canvasList[canvasList.Length - 1];
      }

      return null;
    }


    //this method ensures that our text objects will scale properly with canvas
    public static void UpdateTextScale(this Text textObject)
    {
      if (textObject == null)
      {
        return;
      }
      textObject.resizeTextForBestFit = true;
      textObject.StartCoroutine(WaitToScale(textObject));
    }
    private static IEnumerator WaitToScale(UnityEngine.UI.Text textObject)
    {
      //just yield for a single frame. this guarantees that the mesh renderer is updated.
      yield return null;
      textObject.ApplyBestFit();
      textObject.resizeTextForBestFit = false;
    }

  }
}
