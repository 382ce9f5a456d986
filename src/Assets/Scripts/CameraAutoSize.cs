/*
 * Makes a camera orthographic and sets its size every frame from a target screen size. Screens
 * narrower than the target keep half the target height; wider ones scale it down by the aspect
 * ratio.
 */
using UnityEngine;

public class CameraAutoSize : MonoBehaviour
{
    public Camera GameCamera;
    public Vector2 TargetScreenSize = new Vector2(-1, -1);

    void Awake()
    {
        // Uses this object's own camera if there is one, otherwise Camera.main.
        if (GameCamera == null)
            GameCamera = camera == null ? Camera.main : camera;

        if (GameCamera != null)
        {
            // A non-positive width or height falls back to the GameInfo defaults.
            if (TargetScreenSize.x <= 0.0f || TargetScreenSize.y <= 0.0f)
            {
                TargetScreenSize.x = GameInfo.DefaultScreenWidth;
                TargetScreenSize.y = GameInfo.DefaultScreenHeight;
            }
            GameCamera.isOrthoGraphic = true;
            SetupSize();
        }
    }

    void SetupSize()
    {
        if (GameCamera == null)
            return;

        // E.g. target 1024x768 (aspect 1.333) on a 1920x1080 screen (1.778) gives dif 0.75 and
        // size 768 * 0.75 / 2 = 288; a 4:3 or narrower screen gets 384.
        float currentAspect = (float)GameCamera.pixelWidth/(float)GameCamera.pixelHeight;
        float targetAspect = TargetScreenSize.x/TargetScreenSize.y;

        if (currentAspect > targetAspect)
        {
            float dif = targetAspect / currentAspect;
            GameCamera.orthographicSize = TargetScreenSize.y * dif / 2.0f;
        }
        else
        {
            GameCamera.orthographicSize = TargetScreenSize.y / 2.0f;
        }
    }

    void Update()
    {
        SetupSize();
    }
}
