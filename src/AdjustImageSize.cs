/*
 * Every frame, sets the LayoutElement's preferred height from the Image's sprite. When the sprite
 * fits within the target's width it uses the sprite's pixel height; otherwise it scales that
 * height by targetWidth / spriteWidth. The frame stops early if the target, image, sprite or
 * LayoutElement is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using MyExtensions;

public class AdjustImageSize : MonoBehaviour
{
    public GameObject target;

    private Image image;
    
    private void Start()
    {
    }

    private void Update()
    {
        if (target == null)
            return;

        image = GetComponent<Image>();
        if (image == null || image.sprite == null)
            return;
          
        float targetWidth = target.GetComponent<RectTransform>().GetWidth();
        float spriteWidth = image.sprite.rect.width;
        if (spriteWidth <= targetWidth)
        {
            if (image.sprite == null)
                return;
            LayoutElement l = GetComponent<LayoutElement>();
            if (l == null)
                return;
            l.preferredHeight = image.sprite.rect.height;
            return;
        }
        
        // Example: an 800x600 sprite in a 400-wide target gives a ratio of 0.5 and a preferred
        // height of 300.
        float scaleRatio = targetWidth / spriteWidth;
        if (image.preferredWidth == image.sprite.rect.height * scaleRatio)
            return;
        LayoutElement layoutEl = GetComponent<LayoutElement>();
        if (layoutEl == null)
            return;
        layoutEl.preferredHeight = image.sprite.rect.height * scaleRatio;
    }

    public void SetTarget(GameObject target)
    {
        this.target = target;
    }
}
