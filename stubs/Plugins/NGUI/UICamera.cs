// Stand-in for the NGUI plugin: UICamera (mouse input raycast to colliders, sent as OnPress/OnClick/OnDrag* messages).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    static readonly List<UICamera> list = new List<UICamera>();

    public LayerMask eventReceiverMask = -1;
    public float mouseDragThreshold = 4f;
    public float mouseClickThreshold = 10f;

    GameObject pressed;
    Vector2 pressPos, lastPos;
    bool dragStarted, clickable;

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    public static UICamera FindCameraForLayer(int layer)
    {
        foreach (UICamera cam in list)
        {
            if ((cam.GetComponent<Camera>().cullingMask & (1 << layer)) != 0)
            {
                return cam;
            }
        }
        return null;
    }

    static GameObject Raycast(Vector3 pos)
    {
        foreach (UICamera uiCam in list.OrderByDescending(c => c.GetComponent<Camera>().depth))
        {
            Camera cam = uiCam.GetComponent<Camera>();
            RaycastHit hit;
            if (cam.enabled && cam.pixelRect.Contains(pos)
                && Physics.Raycast(cam.ScreenPointToRay(pos), out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & uiCam.eventReceiverMask))
            {
                return hit.collider.gameObject;
            }
        }
        return null;
    }

    static void Notify(GameObject go, string message, object arg)
    {
        if (go == null)
        {
            return;
        }
        if (arg == null)
        {
            go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Only the left mouse button is read, by the first camera in list; NGUI's UICamera also
    /// handles touches, keyboard and controller input and sends OnHover, OnSelect and OnScroll,
    /// none of which happens here.
    /// </summary>
    void Update()
    {
        if (list.Count == 0 || list[0] != this)
        {
            return;
        }
        Vector3 mouse = Input.mousePosition;
        Vector2 pos = new Vector2(mouse.x, mouse.y);
        if (Input.GetMouseButtonDown(0))
        {
            pressed = Raycast(mouse);
            pressPos = lastPos = pos;
            dragStarted = false;
            clickable = true;
            Notify(pressed, "OnPress", true);
        }
        else if (pressed != null && Input.GetMouseButton(0))
        {
            Vector2 delta = pos - lastPos;
            float total = (pos - pressPos).magnitude;
            lastPos = pos;
            clickable &= total <= mouseClickThreshold;
            if (!dragStarted && total > mouseDragThreshold)
            {
                dragStarted = true;
                Notify(pressed, "OnDragStart", null);
            }
            if (dragStarted && delta.magnitude > 0f)
            {
                Notify(pressed, "OnDrag", delta);
            }
        }
        if (Input.GetMouseButtonUp(0) && pressed != null)
        {
            GameObject go = pressed;
            pressed = null;
            if (dragStarted)
            {
                Notify(go, "OnDragEnd", null);
            }
            Notify(go, "OnPress", false);
            if (clickable && Raycast(mouse) == go)
            {
                Notify(go, "OnClick", null);
            }
        }
    }
}
