using UnityEngine;
using UnityEngine.UI;

internal static class CanvasExtensions
{
    public static Vector2 SizeToParent(this RawImage image, float padding = 1f)
    {
        var parent = image.transform.parent.GetComponentInParent<RectTransform>();
        var imageTransform = image.GetComponent<RectTransform>();
        
        if (!parent)
            return imageTransform.sizeDelta; //if we don't have a parent, just return our original width, height

        // The padding argument is the fraction of the parent to leave empty, so 0.1 becomes a 0.9
        // fill factor; the default of 1 gives zero size.
        padding = 1 - padding;
        float w = 0, h = 0;
        float ratio = (float)image.texture.width / (float)image.texture.height;
        var bounds = new Rect(0, 0, parent.rect.width, parent.rect.height);

        // A 90 or 270 degree rotation swaps which parent side limits the width, so the bounds are
        // transposed first.
        if (Mathf.RoundToInt(imageTransform.eulerAngles.z) % 180 == 90)
        {
            //Invert the bounds if the image is rotated
            bounds.size = new Vector2(bounds.height, bounds.width);
        }
        //Size by height first
        h = bounds.height * padding;
        w = h * ratio;
        // Example: parent 800x400, texture 2:1, padding 0.1 gives h=360, w=720, which fits; with a
        // 3:1 texture w=1080 is too wide, so w=720, h=240.
        if (w > bounds.width * padding)
        { //If it doesn't fit, fallback to width;
            w = bounds.width * padding;
            h = w / ratio;
        }
        imageTransform.sizeDelta = new Vector2(w, h);
        return imageTransform.sizeDelta;
    }
}
