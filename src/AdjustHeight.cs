/*
 * Keeps this object's RectTransform height equal to a target's height plus extraMargin, raised to
 * a floor taken from a CanvasScaler's reference height when one is set. Update calls UpdateHeight
 * every frame, but the resize only happens when the target's height differs from the last seen
 * value. The RectTransformExtensions below supply the width and height reads and the height write.
 */
using UnityEngine;
using MyExtensions;
using UnityEngine.UI;

public class AdjustHeight: MonoBehaviour
{
    public GameObject target;
    public int extraMargin;
    public CanvasScaler canvasScaler;

    private RectTransform rect;
    private RectTransform ownRect;
    private float oldHeight = 0;

    private void Start()
    {
        rect = target.GetComponent<RectTransform>();
        ownRect = gameObject.GetComponent<RectTransform>();
    }

    private void Update()
    {
        UpdateHeight();
    }

    public void UpdateHeight()
    {
        float localHeight = rect.GetHeight();
        // The comparison uses the target's raw height before the floor is applied, so changing
        // canvasScaler or extraMargin alone does not trigger a resize.
        if (localHeight == oldHeight) return;
        oldHeight = localHeight;
        Debug.Log("Update height");
        if (canvasScaler != null)
        {
            if (localHeight < canvasScaler.referenceResolution.y - extraMargin * 1.5f)
            {
                // Example: reference 1920, margin 100 and height 1000 gives 1770, and then 1870
                // after the margin below is added; a taller target keeps its own height.
                localHeight = canvasScaler.referenceResolution.y - extraMargin * 1.5f;
            }
        }

        ownRect.SetHeight(localHeight+extraMargin);
            
    }
}

namespace MyExtensions
{
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }

        public static float GetHeight(this RectTransform rectTransform)
        {
            return rectTransform.rect.height;
        }

        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            // Writes sizeDelta.y, which equals the rect height only when the vertical anchors
            // coincide; the width part is kept.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
        }
    }
}
