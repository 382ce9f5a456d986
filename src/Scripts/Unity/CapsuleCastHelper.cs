/*
 * Finds colliders that overlap a capsule lying along the z axis at a world point, using a trigger
 * collider on one shared GameObject. CastAt moves the capsule to the point. A coroutine then waits
 * one fixed update, collects the colliders OnTriggerStay reports during the next one, passes them
 * to the callback and parks the capsule far away. All casts share this one object and list, so a
 * second CastAt before the first callback clears and moves the same capsule.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CapsuleCastHelper : MonoBehaviour
{

    private static CapsuleCastHelper m_instance;

    private bool m_doCollectHits;
    private List<Collider> m_currentList = new List<Collider>();

    void PutOutsideOfScene()
    {
        transform.position = new Vector3(-10000, -10000, 0);
    }

    // Use this for initialization
    void Awake () 
    {
        var camera = Camera.main;
        var rb = gameObject.GetOrAddComponent<Rigidbody>();
        {
            rb.useGravity = false;
            // A kinematic rigidbody lets the trigger receive OnTriggerStay without being moved by
            // physics.
            rb.isKinematic = true; 
        }

        var capsuleCollider = gameObject.GetOrAddComponent<CapsuleCollider>();
        {
            capsuleCollider.isTrigger = true;
            capsuleCollider.radius = 50;
            // The length is three far-clip distances along z, so the capsule spans the camera's
            // whole depth range.
            capsuleCollider.height = camera.farClipPlane * 3;
            capsuleCollider.direction = 2; // z
            
        }

        PutOutsideOfScene();
    }

    void OnTriggerStay(Collider other)
    {
        if (!m_doCollectHits)
        {
            return;
        }

        // OnTriggerStay repeats every physics step for each overlap, so duplicates are skipped.
        if (!m_currentList.Contains(other))
        {
            m_currentList.Add(other);
        }
    }

    IEnumerator WaitTrigger_Routine(System.Action<Collider[]> callback)
    {
        // lock to exclude any processing
        yield return new WaitForFixedUpdate();

        m_doCollectHits = true;
        // synchronize the processing queue
        yield return new WaitForFixedUpdate();

        // ToArray hands over a copy, so clearing m_currentList later leaves the callback's array
        // intact.
        callback(m_currentList.ToArray());

        m_doCollectHits = false;

        PutOutsideOfScene();   
    }

    void PrepareCast (Vector3 worldPoint, float radius, System.Action<Collider[]> callback) 
    {
        (this.collider as CapsuleCollider).radius = radius;
        this.transform.position = worldPoint;
        m_currentList.Clear();

        StartCoroutine( WaitTrigger_Routine(callback) );
    }

    public static void CastAt(Vector3 worldPoint, float radius, System.Action<Collider[]> callback)
    {
        CapsuleCastHelper instance = Prepare();

        var camera = Camera.main;

        // Centres the capsule half the far-clip distance beyond the camera; a camera at z -10 with
        // a far plane of 1000 gives z 490.
        float z = camera.transform.position.z + camera.farClipPlane / 2;
        instance.PrepareCast(new Vector3(worldPoint.x, worldPoint.y, z), radius, callback);
    }

    public static CapsuleCastHelper Prepare()
    {
        if (m_instance == null)
        {
            var gameObj = new GameObject("_Capsule Cast Helper", new [] { typeof(Rigidbody), typeof(CapsuleCollider), typeof(CapsuleCastHelper) } );
            m_instance = gameObj.GetComponent<CapsuleCastHelper>();
        }

        return m_instance;
    }
}
