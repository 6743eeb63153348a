/*
 * Extensions that fit UI Text to its box. They turn best fit on, wait one frame so the text
 * generator computes a best-fit size, then write that size back as a fixed font size and turn best
 * fit off again. ApplyBestFit divides the generator's size by the outermost parent Canvas's scale
 * factor, e.g. 48 under scaleFactor 2 becomes fontSize 24.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.UI
{
    public static class DynamicTextScaleExtentions
    {
        [PublicAPI]
        public static void UpdateText(this Text myText, string text)
        {
            if (myText == null)
                return;

            myText.text = text;
            UpdateTextScale(myText);
        }

        [PublicAPI]
        public static void ApplyBestFit(this Text text)
        {
            if (text == null)
                return;

            var scale = 1f;
            var canvas = text.GetHighestCanvas();

            if (canvas != null)
                scale = 1f / canvas.scaleFactor;

            text.fontSize = Mathf.RoundToInt(text.cachedTextGenerator.fontSizeUsedForBestFit * scale);
        }

        [PublicAPI]
        public static Canvas GetHighestCanvas<T>(this T component) where T : Component
        {
            if (component == null)
                return null;

            var results = component.GetComponentsInParent<Canvas>();

            // GetComponentsInParent lists the nearest Canvas first, so the last element is the
            // outermost one.
            if (results != null && results.Length > 0)
                return results[results.Length - 1];

            return null;
        }

        public static void UpdateTextScale(this Text textObject)
        {
            if (textObject == null)
            {
                return;
            }

            textObject.resizeTextForBestFit = true;
            // The coroutine runs on the Text's own MonoBehaviour, so it ends if that object is
            // disabled or destroyed before the next frame.
            textObject.StartCoroutine(WaitToScale(textObject));
        }

        static IEnumerator WaitToScale(Text textObject)
        {
            yield return null;

            ApplyBestFit(textObject);

            textObject.resizeTextForBestFit = false;
        }
    }
}
