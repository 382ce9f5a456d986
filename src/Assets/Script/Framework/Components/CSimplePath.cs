/*
 * Guides a walker object along a fixed sequence of step objects that must be touched in order.
 * Each correct touch tweens PathWalker to that step, draws a line from the previous step and
 * raises step events. Touches are ignored while a move runs: m_inProgress is set when the tween
 * starts and cleared by MoveComplete, which also advances the index and raises OnDone after the
 * last step. Touching another listed step raises OnWrongSelected instead. A CSimplePathStep on a
 * step overrides the component's move time or speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static GEvents;
using UnityEngine;

[ComponentDescription(Name = "Simple Path")]
[RequireComponent(typeof(AutoSubscriber))]
public class CSimplePath : ComponentBase
{
    [Serializable]
    public class LineSettings
    {
        public Material LineMaterial;
        public float LineWidth = 3.0f;
        public bool FlatLine;

        /// <summary>
        /// Z used for both line ends when FlatLine is set, in place of the steps' own depths.
        /// </summary>
        public float FlatZCoord;
    }

    public GameObject PathWalker;

    /// <summary>
    /// Index of the next step to touch; once it equals PathSteps.Count the path is finished and
    /// OnTouch returns at once.
    /// </summary>
    int m_currentStepIndex = 0;
    bool m_inProgress = false;

    [HideInInspector]
    public EventPoint OnStepBegin = new EventPoint();
    [HideInInspector]
    public EventPoint OnStepDone = new EventPoint();
    [HideInInspector]
    public EventPoint OnDone = new EventPoint();
    [HideInInspector]
    public EventPoint OnWrongSelected = new EventPoint();

    /// <summary>
    /// A positive MoveTime wins over MoveSpeed; if both are zero or less, a correct touch throws.
    /// </summary>
    public float MoveTime = -1.0f;
    public float MoveSpeed = 100.0f;

    public iTween.EaseType EasyType = iTween.EaseType.linear;

    public LineSettings LineSetup = new LineSettings();

    public List<GameObject> PathSteps = new List<GameObject>();

    void Awake()
    {
        // Gives every step a collider so the screen pick can hit it.
        PathSteps.ForEach(Utils.SetupDefaultCollider);
        m_currentStepIndex = 0;
    }

    void AddWayLine(Vector3 pos1, Vector3 pos2)
    {
        // Each line is a new child object, so lines accumulate under this transform.
        GameObject newline = new GameObject("line", typeof(LineRenderer));

        newline.transform.parent = transform;
        newline.transform.localPosition = Vector3.zero;

        LineRenderer lineRenderer = newline.GetComponent<LineRenderer>();

        lineRenderer.SetVertexCount(2);
        lineRenderer.SetPosition(0, pos1);
        lineRenderer.SetPosition(1, pos2);

        lineRenderer.SetWidth(LineSetup.LineWidth, LineSetup.LineWidth);
        lineRenderer.material = LineSetup.LineMaterial;
    }

    public static Vector3 GetStepPosition(GameObject step)
    {
        // A LocalOffset among the step's children shifts the target in x and y only; the step's
        // own z is kept.
        LocalOffset offset = step.GetComponentInChildren<LocalOffset>();
        Vector3 position = offset == null
            ? step.transform.position
            : new Vector3(offset.WorldPosition.x, offset.WorldPosition.y, step.transform.position.z);
        // Subtracts 0.1 from z; e.g. a step at (10, 20, 5) yields (10, 20, 4.9).
        return position + new Vector3(0, 0, -0.1f);
    }

    [EventHandler]
    private void OnTouch(InputEvents.TouchBegan ev)
    {
        if (m_currentStepIndex >= PathSteps.Count || PathWalker == null || m_inProgress)
            return;

        // The walker is left out of picking so it does not block touches on a step beneath it.
        GameObject touchObj = FuncEvent<PickingHelper.PickAtScreen, GameObject>.Call(new PickingHelper.PickAtScreen
        {
            PickAt = ev.Position,
            Ignore = new GameObject[]{ PathWalker }
        });

        if (touchObj == null)
            return;

        GameObject currStep = PathSteps[m_currentStepIndex];

        if (touchObj == currStep)
        {
            // The first step has no predecessor, so no line is drawn for it.
            if (m_currentStepIndex > 0)
            {
                GameObject prevStep = PathSteps[m_currentStepIndex-1];
                Vector3 prevPos = GetStepPosition(prevStep);

                Vector3 currPos = GetStepPosition(currStep);

                if (LineSetup.FlatLine)
                {
                    prevPos.z = currPos.z = LineSetup.FlatZCoord;
                }
                AddWayLine(prevPos, currPos);
            }

            OnStepBegin.Raise(currStep);

            // Also notifies other components on this object through a PathStepBegin message, which
            // need not have a receiver.
            SendMessage("PathStepBegin", currStep, SendMessageOptions.DontRequireReceiver);

            string moveParam = null;
            float moveValue = 0.0f;

            // override move speed or move time
            var simpleStep = currStep.GetComponent<CSimplePathStep>();
            // A step override applies if either value is positive, and its time wins over its
            // speed; e.g. time 2 and speed 50 moves in 2 seconds.
            if (simpleStep != null && (simpleStep.OverrideMoveSpeed > 0.0f || simpleStep.OverrideMoveTime > 0.0f))
            {
                if (simpleStep.OverrideMoveTime > 0.0f)
                {
                    moveParam = "time";
                    moveValue = simpleStep.OverrideMoveTime;
                }
                else
                {
                    moveParam = "speed";
                    moveValue = simpleStep.OverrideMoveSpeed;
                }
            }
            else        // use default param
            {
                if (MoveTime > 0.0f)
                {
                    moveParam = "time";
                    moveValue = MoveTime;
                }
                else if (MoveSpeed > 0.0f)
                {
                    moveParam = "speed";
                    moveValue = MoveSpeed;
                }
                else throw new Exception("Move Speed or Move Time must be specified !");
            }

            // iTween calls MoveComplete on this object by name, passing currStep as its argument.
            iTween.MoveTo(PathWalker, Utils.Hash("position", GetStepPosition(currStep),
                                                 moveParam, moveValue,
                                                 "easetype", EasyType,
                                                 "oncomplete", "MoveComplete",
                                                 "oncompletetarget", gameObject,
                                                 "oncompleteparams", currStep));
            m_inProgress = true;
        }
        else if (PathSteps.Contains(touchObj))
        {
            OnWrongSelected.Raise(gameObject);
        }
    }

    private void MoveComplete(GameObject sender)
    {
        OnStepDone.Raise(sender);

        // The index is advanced before the comparison, so with three steps OnDone fires on the
        // third completion, when the index reaches 3.
        if (++m_currentStepIndex == PathSteps.Count)
        {
            OnDone.Raise(gameObject);
        }
        m_inProgress = false;
    }
}
