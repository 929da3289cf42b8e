/*
 * Holds references to three images: background, photo and paper clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class PassagePhotoHelper : MonoBehaviour
{
    public Image background;
    public Image photo;
    public Image paperClip;


}
