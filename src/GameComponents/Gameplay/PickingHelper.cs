/*
 * Handles two picking events from the global hub. PickAtScreen casts a ray through a screen point
 * and returns the nearest hit or the first accepted one. PickAtScreenRegion gathers colliders
 * around a screen point and hands them to a callback. AutoSubscriber is required so both tagged
 * handlers register while enabled. Both events are marked Required, so raising either with no live
 * handler throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
public class PickingHelper : MonoBehaviour
{
    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Required)]
    public class PickAtScreen:GEvents.FuncEvent<PickAtScreen, GameObject>
    {
        /// <summary>
        /// A null PickingCamera falls back to Camera.main. Ignore objects are excluded from the
        /// ray, and a Filter makes the pick return the first hit it accepts.
        /// </summary>
        public Camera PickingCamera = null;
        public Vector2 PickAt;
        public IEnumerable<GameObject> Ignore = null;
        public Predicate<GameObject> Filter = null;
    }

    [GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.Required)]
    public class PickAtScreenRegion : GEvents.ActionEvent<PickAtScreenRegion>
    {
        public Camera PickingCamera = null;
        public Vector2 PickAt;
        /// <summary>
        /// RegionRadius is passed to the area cast. PickAll keeps every match instead of only the
        /// first, and without a Callback the handler only logs a warning.
        /// </summary>
        public float RegionRadius = 50f;
        public IEnumerable<GameObject> Ignore = null;
        public Predicate<GameObject> Filter = null;
        public bool PickAll = false;
        public Action<GameObject[]> Callback = null;
    }

    #region MonoBehaviour Methods
    private void Awake()
    {
        // Parents the object returned by CapsuleCastHelper.Prepare under this one, so it shares
        // this object's lifetime.
        CapsuleCastHelper.Prepare().transform.parent = transform;
    }
    #endregion

    #region Events Handlers
    [GEvents.EventHandler]
    GameObject HandlePickAtScreen(PickAtScreen ev)
    {
        List<int> layersLog = null;
        if (ev.Ignore != null)
        {
            // Ignore objects are moved temporarily to the built-in Ignore Raycast layer, which
            // raycasts with the default mask skip. Their original layers are recorded in
            // enumeration order.
            layersLog = new List<int>();
            int ignoreLayer = LayerMask.NameToLayer("Ignore Raycast");
            foreach (GameObject ignoreGo in ev.Ignore)
            {
                layersLog.Add(ignoreGo.layer);
                ignoreGo.layer = ignoreLayer;
            }
        }

        GameObject pickedObj = null;
        var vpPointCam = ev.PickingCamera == null ? Camera.main : ev.PickingCamera;
        var pos = ev.PickAt;
        Ray ray = vpPointCam.ScreenPointToRay(pos);

        // Without a filter, a single Raycast gives the closest hit.
        if (ev.Filter == null)
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                pickedObj = hit.collider.gameObject;
            }
        }
        else
        {
            RaycastHit[] hits = Physics.RaycastAll(ray);
            if (hits != null && hits.Length > 0)
            {
                List<GameObject> hitObjects = new List<GameObject>();
                foreach (RaycastHit hit in hits)
                {
                    hitObjects.Add(hit.collider.gameObject);
                }
                // Hits are ordered by the object's world z, not by hit distance. Objects at z 5, 2
                // and 9 are tested in the order 2, 5, 9, and the first the Filter accepts wins.
                hitObjects.Sort((o1, o2) => o1.transform.position.z.CompareTo(o2.transform.position.z));

                foreach (GameObject hitGo in hitObjects)
                {
                    if (ev.Filter(hitGo))
                    {
                        pickedObj = hitGo;
                        break;
                    }
                }
            }
        }

        if (ev.Ignore != null)
        {
            int logCounter = 0;
            foreach (GameObject ignoreGo in ev.Ignore)
            {
                // Layers are restored by position, so Ignore must yield the same objects in the
                // same order on both passes.
                ignoreGo.layer = layersLog[logCounter++];
            }
        }

        return pickedObj;
    }

    [GEvents.EventHandler]
    void HandlePickAtScreenRegion(PickAtScreenRegion ev)
    {
        if (ev.Callback == null)
        {
            Logs.LogW("Call 'PickAtScreenRegion',  but Callback isn't specified");
            return;
        }

        var cam = ev.PickingCamera == null ? Camera.main : ev.PickingCamera;
        Vector3 screenPos = cam.ScreenToWorldPoint(new Vector3(ev.PickAt.x, ev.PickAt.y, cam.transform.position.z + cam.nearClipPlane + 0.5f));
        // Only x and y of the converted point are used. The sphere centre sits at the camera's z
        // plus half the far clip distance, e.g. camera z -10 with far 1000 gives z 490.
        Vector3 spherePos = new Vector3(screenPos.x, screenPos.y, cam.transform.position.z + cam.farClipPlane / 2);

        CapsuleCastHelper.CastAt(spherePos, ev.RegionRadius, (hitColliders) => {
            var foundObj = new List<GameObject>();
            if (hitColliders.Length > 0)
            {
                foreach (var c in hitColliders)
                {
                    foundObj.Add(c.gameObject);
                }

                // Results are sorted by world z, like the ray pick. Objects in Ignore, and any the
                // Filter rejects, are removed.
                foundObj.Sort((o1, o2) => o1.transform.position.z.CompareTo(o2.transform.position.z));

                if (ev.Ignore != null || ev.Filter != null)
                {
                    var toIgnore = ev.Ignore == null ? new List<GameObject>() : new List<GameObject>(ev.Ignore);

                    Predicate<GameObject> remove = go => {
						if (toIgnore.Contains(go))
						{
							return true;
						}

					    return ev.Filter == null ? false : ev.Filter(go) == false;
                    };

                    foundObj.RemoveAll(remove);
                }
            }

            // Unless PickAll is set, only the lowest-z object is kept; for objects at z 3, 1 and 7
            // the callback gets the one at z 1.
            if (foundObj.Count > 1 && ev.PickAll == false)
            {
                foundObj.RemoveRange(1, foundObj.Count - 1);
            }

            // The callback runs even when nothing was found, receiving an empty array.
            ev.Callback(foundObj.ToArray());

        });
    }
    #endregion
}
