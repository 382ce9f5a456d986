using System;
using System.Collections.Generic;
using UnityEngine;

//! Multizone indicator with scrolling target
public class MultiZoneIndicator: MonoBehaviour
{
    /// <summary>
    /// Offset marks the zone end. Each zone starts where the previous one ends, with the first
    /// starting at 0, so the entries must be in ascending Offset order.
    /// </summary>
    [Serializable]
    public class ZoneEntry
    {
        //! Zone index (used to get style)
        public int Index;

        //! Offset of zone END from left bound (in 0-1 where 0 is 0% and 1 is 100%)
        public float Offset;
    }

    [Serializable]
    public class IndicatorSettings
    {
        //! Zone config
        public List<ZoneEntry> Zones = new List<ZoneEntry>();

        //! Order of zone color sube
        public bool FromLeftToRight = true;
    }

    //! Contains scrollable object
    public Transform ControlledTransform;

    //! Indicator controller.
    /** To show target position and get type of hit */
    [NonSerialized]
    public IndicatorController Controller;

    //! Zone settings
    public IndicatorSettings Settings = new IndicatorSettings();

    //! Look settings
    public MultiZoneIndicatorLook.LookSettings LookSettings = new MultiZoneIndicatorLook.LookSettings();

    //! Gets zone entry for specified linear offset
    public static ZoneEntry GetZoneAtOffset(List<ZoneEntry> zones, float offset)
    {
        // Returns the first zone containing offset. A boundary value belongs to the earlier zone.
        // With ends 0.3, 0.7 and 1.0, offset 0.3 gives the first zone and 0.5 the second. The
        // result is null for an empty list or an offset past the last end.
        ZoneEntry result = null;
        float lastEdge = 0.0f;
        for (int index = 0; index < zones.Count && result == null; index++)
        {
            ZoneEntry zoneAt = zones[index];
            if (lastEdge <= offset && offset <= zoneAt.Offset)
            {
                result = zoneAt;
            }
            lastEdge = zoneAt.Offset;
        }

        return result;
    }

    //! Indicator controller
    public abstract class IndicatorController: MonoBehaviour
    {
        //! Raised when position leaves a zone
        public event Action<int> LeaveZone;

        //! Raised when position enters a new zone
        public event Action<int> EnterZone;

        //! Gets zone type for specified indicator value
        public MultiZoneIndicator.ZoneEntry GetZone(float offset)
        {
            return MultiZoneIndicator.GetZoneAtOffset(m_settings.Zones, offset);
        }

        //! Called each frame if position within zone
        public event Action<int> StayInZone;

        //! Initializes instance
        public virtual void Initialize(MultiZoneIndicator.IndicatorSettings settings, MultiZoneIndicatorLook.LookSettings look)
        {
            m_settings = settings;
        }

        //! Current value of indicator in 0-1 range
        public float Position
        {
            get
            {
                return m_value;
            }
            set
            {
                float newValue = Mathf.Clamp01(value);
                // Right-to-left mirrors the stored value: setting 0.2 stores 0.8, and the getter
                // then returns 0.8.
                if (!m_settings.FromLeftToRight)
                {
                    newValue = 1.0f - newValue;
                }
                if (m_value != newValue)
                {
                    // A negative m_value means Position was never set. The first set raises only
                    // EnterZone.
                    MultiZoneIndicator.ZoneEntry oldZone = m_value < 0 ? null : GetZone(m_value);
                    MultiZoneIndicator.ZoneEntry newZone = GetZone(newValue);
                    if (oldZone == null && newZone != null)
                    {
                        RaiseEnterZone(newZone.Index);
                    }
                    else if (oldZone != null && (newZone == null || oldZone.Index != newZone.Index))
                    {
                        // Leave is always raised before enter.
                        RaiseLeaveZone(oldZone.Index);
                        if (newZone != null)
                        {
                            RaiseEnterZone(newZone.Index);
                        }
                    }
                    // m_value changes only after the events, so handlers reading Position still
                    // see the old value.
                    m_value = newValue;

                    if (m_controlledTransform != null)
                    {
                        m_controlledTransform.position = GetControlledPosition(m_value);
                    }
                }
            }
        }

        //! Contains game object that controlled vertically during slider position changes
        public Transform ControlledTransform
        {
            get { return m_controlledTransform; }
            set
            {
                m_controlledTransform = value;
                // The position is applied at once. Before the first Position set, m_value is -1,
                // which places the transform one indicator width left of the left edge.
                m_controlledTransform.position = GetControlledPosition(m_value);
            }
        }

        //! Returns controlled transform position for specified relative offset
        protected abstract Vector3 GetControlledPosition(float value);

        //! Raise leave zone event
        protected void RaiseLeaveZone(int index)
        {
            if (LeaveZone != null)
            {
                LeaveZone(index);
            }
        }

        //! Raise enter zone event
        protected void RaiseEnterZone(int index)
        {
            if (EnterZone != null)
            {
                EnterZone(index);
            }
        }

        //! Raise stay in zone event
        protected void RaiseStayInZone(int index)
        {
            if (StayInZone != null)
            {
                StayInZone(index);
            }
        }

        private MultiZoneIndicator.IndicatorSettings m_settings;
        protected Transform m_controlledTransform;
        private float m_value = -1;
    }

    void Awake()
    {
        // The controller lives on its own child object, centred on this indicator.
        IndicatorController controller = CreateInstance(Settings, LookSettings);
        controller.transform.parent = transform;
        controller.transform.localPosition = Vector3.zero;
        if (ControlledTransform != null)
        {
            controller.ControlledTransform = ControlledTransform;
        }
        Controller = controller;
    }

    //! Returns indicator controller instance
    public static IndicatorController CreateInstance(MultiZoneIndicator.IndicatorSettings settings, MultiZoneIndicatorLook.LookSettings look)
    {
        // Initialize runs before the controller is returned because the Position setter reads the
        // settings.
        GameObject obj = new GameObject("Multizone Indicator", typeof(MultiZoneIndicatorController));
        MultiZoneIndicatorController result = obj.GetComponent<MultiZoneIndicatorController>();
        result.Initialize(settings, look);
        return result;
    }

    //! Draw gizmos for editor
    public static void DrawGizmos(GameObject host, List<ZoneEntry> zones, MultiZoneIndicatorLook.LookSettings lookSettings)
    {
        // 476 x 42 matches the plane mesh built in MultiZoneIndicatorController.Initialize.
        Gizmos.DrawWireCube(host.transform.position, new Vector3(476, 42, 2));
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmos(gameObject, Settings.Zones, LookSettings);
    }
}
