/*
 * Builds and drives a horizontal bar whose highlighted middle span, given as fractions
 * ActiveZoneMin..ActiveZoneMax of its width, is the active zone. CreateInstance returns a
 * DefaultIndicator. At construction it spawns a plane under the host and sizes it from the custom
 * size or the texture. It then either bakes the zone into a generated gradient texture
 * (SimpleColored) or adds a separate zone plane (other styles). Callers then set
 * ControlledTransform and Position, and each change moves that transform along the bar's rendered
 * width. GetZoneBounds is shared by the constructor and the editor gizmos, so both place the zone
 * the same way.
 */
using System;
using UnityEngine;

public class ActiveZoneIndicator: MonoBehaviour
{
    [Serializable]
    public class IndicatorSettings
    {
        //! Min value for active zone
        public float ActiveZoneMin = 0.25f;

        //! Max value for active zone
        public float ActiveZoneMax = 0.75f;
    }

    public IndicatorSettings Settings = new IndicatorSettings();
    public ActiveZoneIndicatorLook.LookSettings LookSettings = new ActiveZoneIndicatorLook.LookSettings();

    //! Creates indicator instance
    public static IActiveZoneIndicator CreateInstance(
        GameObject host,
        IndicatorSettings indicatorSettings,
        ActiveZoneIndicatorLook.LookSettings lookSettings)
    {
        // The host may be null; the constructor then leaves the new object unparented.
        IActiveZoneIndicator result = new DefaultIndicator(host, indicatorSettings, lookSettings);
        return result;
    }

    //! Calculates active zone bounds
    public static Bounds GetZoneBounds(GameObject host, IndicatorSettings settings, float width, float height)
    {
        // Bounds are in world space around the host's position: startX is the bar's left edge, and
        // the zone centre is that edge plus ActiveZoneMin of the width plus half the zone width.
        // For a host at x=0, width 350 and zone 0.25..0.75: startX=-175, zoneWidth=175, centre
        // x=-175+87.5+87.5=0. Height is shrunk to 95% and depth is fixed at 0.9.
        float startX = host.transform.position.x - width / 2;
        float zoneWidth = (settings.ActiveZoneMax - settings.ActiveZoneMin) * width;
        return new Bounds(
            new Vector3(startX + settings.ActiveZoneMin * width + zoneWidth / 2, host.transform.position.y, host.transform.position.z),
            new Vector3(zoneWidth, height * 0.95f, 0.9f));
    }

    //! Draws gizmos for editor
    public static void DrawGizmos(GameObject host, IndicatorSettings settings, ActiveZoneIndicatorLook.LookSettings lookSettings)
    {
        // Draw outer bounds
        Gizmos.color = lookSettings.Color1;
        float width = lookSettings.CustomSize.x;
        float height = lookSettings.CustomSize.y;
        // The texture size is used only when custom size is off and a texture exists, the same
        // rule the constructor applies, so the gizmo matches the built plane.
        if (!lookSettings.UseCustomSize && lookSettings.Texture1 != null)
        {
            width = lookSettings.Texture1.width;
            height = lookSettings.Texture1.height;
        }
        Gizmos.DrawWireCube(host.transform.position, new Vector3(width, height, 1));

        // Draw active zone
        Gizmos.color = lookSettings.Color2;
        Bounds activeZoneBounds = ActiveZoneIndicator.GetZoneBounds(host, settings, width, height);
        Gizmos.DrawCube(activeZoneBounds.center, activeZoneBounds.size);
    }

    //! Represents zone indicator functionality
    public interface IActiveZoneIndicator: IDisposable
    {
        //! Gets indicator's game object
        GameObject GetGameObject();

        //! Represents current position
        float Position { get; set; }

        //! Gets active zone
        Vector2 ActiveZone { get; }

        //! Gets or sets controlled transform
        Transform ControlledTransform { get; set; }
    }

    // Actual indicator implementation
    private class DefaultIndicator: IDisposable, IActiveZoneIndicator
    {
        public DefaultIndicator(
            GameObject host,
            IndicatorSettings indicatorSettings,
            ActiveZoneIndicatorLook.LookSettings lookSettings)
        {
            // Stored as x=min and y=max; callers test Position against this pair.
            m_activeZone = new Vector2(indicatorSettings.ActiveZoneMin, indicatorSettings.ActiveZoneMax);
            m_obj = new GameObject("Zone Indicator", typeof(MeshFilter), typeof(MeshRenderer));
            if (host != null)
            {
                m_obj.transform.parent = host.transform;
            }
            // Zero local offset puts the bar at the host's position, which the zone plane
            // placement below reads through GetZoneBounds(m_obj, ...).
            m_obj.transform.localPosition = Vector3.zero;

            float width = 0;
            float height = 0;
            if (lookSettings.UseCustomSize || lookSettings.Texture1 == null)
            {
                width = lookSettings.CustomSize.x;
                height = lookSettings.CustomSize.y;
            }
            else
            {
                width = lookSettings.Texture1.width;
                height = lookSettings.Texture1.height;
            }

            MeshRenderer renderer = m_obj.GetComponent<MeshRenderer>();
            renderer.material = lookSettings.ElementsMaterial;

            MeshFilter mf = m_obj.GetComponent<MeshFilter>();
            // Only this base plane is scaled by LineScale; the foreground and the zone bounds use
            // the unscaled width and height.
            mf.mesh = GeomUtils.CreatePlaneMesh(width * lookSettings.LineScale.x, height * lookSettings.LineScale.y);

            if (lookSettings.LookStyle == ActiveZoneIndicatorLook.LookStyleType.SimpleColored)
            {
                // In this style Color1 and Color2 go into the generated texture rather than into
                // the material color.
                renderer.material.color = Color.white;
                renderer.material.mainTexture = MakeTexture(
                    indicatorSettings.ActiveZoneMin,
                    indicatorSettings.ActiveZoneMax,
                    lookSettings.Color1,
                    lookSettings.Color2);

                // Create foreground texture, if need
                if (lookSettings.Texture1 != null)
                {
                    GameObject foreground = new GameObject("Foreground", typeof(MeshFilter), typeof(MeshRenderer));
                    foreground.transform.parent = m_obj.transform;
                    // The small z offset keeps the foreground off the base plane's depth so the
                    // two do not share one surface.
                    foreground.transform.localPosition = new Vector3(0, 0, -0.01f);
                    foreground.GetComponent<MeshFilter>().mesh = GeomUtils.CreatePlaneMesh(width, height);

                    MeshRenderer foregroundRenderer = foreground.GetComponent<MeshRenderer>();
                    foregroundRenderer.material = lookSettings.ElementsMaterial;
                    foregroundRenderer.material.color = Color.white;
                    foregroundRenderer.material.mainTexture = lookSettings.Texture1;
                }
            }
            else
            {
                renderer.material.color = lookSettings.Color1;
                renderer.material.mainTexture = lookSettings.Texture1;

                // Create active zone
                GameObject activeZone = new GameObject("Active Zone", typeof(MeshFilter), typeof(MeshRenderer));
                activeZone.transform.parent = m_obj.transform;

                // Bounds are taken from m_obj's world position, so the zone plane is positioned in
                // world space and moved 0.01 along z off the base plane.
                Bounds activeZoneBounds = GetZoneBounds(m_obj, indicatorSettings, width, height);
                activeZone.GetComponent<MeshFilter>().mesh = GeomUtils.CreatePlaneMesh(activeZoneBounds.size.x, activeZoneBounds.size.y);
                activeZone.transform.position = new Vector3(
                    activeZoneBounds.center.x,
                    activeZoneBounds.center.y,
                    activeZoneBounds.center.z - 0.01f);

                MeshRenderer activeZoneRenderer = activeZone.GetComponent<MeshRenderer>();
                activeZoneRenderer.material = lookSettings.ElementsMaterial;
                activeZoneRenderer.material.color = lookSettings.Color2;
                activeZoneRenderer.material.mainTexture = lookSettings.Texture2;
            }
        }

        GameObject IActiveZoneIndicator.GetGameObject()
        {
            return m_obj;
        }

        float IActiveZoneIndicator.Position
        {
            get { return m_targetValue; }
            set
            {
                // Input is clamped to 0..1, and the controlled transform moves only on a real
                // change; because the field starts at 0, a first assignment of 0 does nothing.
                // After Dispose, a changing assignment throws through SetControlledPosition.
                float newValue = Mathf.Clamp01(value);
                if (m_targetValue != newValue)
                {
                    m_targetValue = newValue;
                    SetControlledPosition(m_targetValue);
                }
            }
        }

        Vector2 IActiveZoneIndicator.ActiveZone
        {
            get { return m_activeZone; }
        }

        Transform IActiveZoneIndicator.ControlledTransform
        {
            get { return m_controlledTransform; }
            set
            {
                // Assigning moves the new transform to the current position at once, and throws
                // after Dispose even when null is assigned.
                m_controlledTransform = value;
                SetControlledPosition(m_targetValue);
            }
        }

        void IDisposable.Dispose()
        {
            // Destroying m_obj also removes the foreground or zone child created under it; nulling
            // it makes a second Dispose do nothing.
            if (m_obj != null)
            {
                UnityEngine.Object.Destroy(m_obj);
                m_obj = null;
            }
        }

        // Set position of controlled transform
        private void SetControlledPosition(float value)
        {
            if (m_obj == null)
            {
                throw new InvalidOperationException("Indicator object not initialized or already disposed");
            }
            if (m_controlledTransform != null)
            {
                // New X position is calculated by getting X position of left edge of indicator and adding indicators width multiplied by value
                Bounds bounds = m_obj.renderer.bounds;
                Vector3 center = bounds.center;
                // For bounds centred at x=0 with width 350, value 0.5 gives -175+175=0 and value 0
                // gives the left edge -175. The bounds reflect the LineScale-scaled plane, and z
                // stays the controlled transform's own.
                float leftEdge = center.x - bounds.extents.x;
                float xPos = leftEdge + value * bounds.size.x;
                m_controlledTransform.position = new Vector3(xPos, center.y, m_controlledTransform.position.z);
            }
        }

        private static Texture2D MakeTexture(float zoneMin, float zoneMax, Color color1, Color color2)
        {
            float zoneOffset = 0.0f;
            float zoneStart = zoneMin - zoneOffset;
            float zoneEnd = zoneMax + zoneOffset;
            float zoneSize = zoneEnd - zoneStart;
            // zoneCenter is the half-width measured from zoneStart, so shading is 1 at the zone
            // middle and falls linearly to 0 at both edges, then gets +0.1 and is clamped. For
            // zone 0.25..0.75: zoneCenter=0.25; value 0.5 gives shading 1, pure Color2; value 0.25
            // gives 0, raised to 0.1, mostly Color1. Values outside the zone get Color1 unchanged.
            float zoneCenter = zoneSize / 2;
            return Tools.TextureGenerator.GenerateLinearTexture(256, false, false, value =>
            {
                Color result = color1;
                bool inZone = value >= zoneStart && value <= zoneEnd;
                if (inZone)
                {
                    float offset = value - zoneStart;
                    float shading = 1- (Mathf.Abs(offset - zoneCenter) / zoneCenter);
                    shading = Mathf.Clamp01(shading + 0.1f);
                    result = Color.Lerp(color1, color2, shading);
                }
                return result;
            });
        }

        private GameObject m_obj;
        private Transform m_controlledTransform;
        private float m_targetValue;
        private Vector2 m_activeZone;
    }
}
