/*
 * Keeps one persistent handle to the Camera on this GameObject. It exposes that camera and lets
 * callers change its clear flags and switch single named layers on or off in its culling mask.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
    public static CameraController instance;

    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }

        _camera = gameObject.GetComponent<Camera>();
    }

    private Camera _camera;
    public Camera Camera
    {
        get
        {
            return _camera;
        }
    }

    public void SetClearFlags(CameraClearFlags value)
    {
        _camera.clearFlags = value;
    }

    public void ShowLayer(bool value, string layerName)
    {
        // The layer index becomes a one-bit mask, so layer 8 gives 256; OR sets that bit, and AND
        // with its complement clears it, leaving the other layers as they were.
        if (value)
            _camera.cullingMask |= 1 << LayerMask.NameToLayer(layerName);
        else
            _camera.cullingMask &= ~(1 << LayerMask.NameToLayer(layerName));
    }
}
