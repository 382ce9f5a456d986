/*
 * Renders a multi-zone bar as one 476 by 42 plane textured from the zone list, and supplies the
 * base controller's marker placement and per-frame zone reporting. Initialize must be called
 * before use. It stores the settings through the base class, then builds the mesh, material and
 * texture. Each frame, Update reports the zone under Position through the stay-in-zone event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//! Actual controller of multizone indicator
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class MultiZoneIndicatorController : MultiZoneIndicator.IndicatorController
{
    private static Texture2D MakeZonesTexture(int width, List<MultiZoneIndicator.ZoneEntry> zones, MultiZoneIndicatorLook.LookSettings look)
    {
        Func<int, Color> getIndexColor = (index) =>
        {
            // Zones without a matching look entry are drawn black.
            MultiZoneIndicatorLook.ZoneLook zoneLook = look.Zones.Find(z => { return index == z.Index; } );
            Color resultColor = zoneLook == null ? Color.black : zoneLook.Color;
            return resultColor;
        };

        float transitionWidth = 0.07f;
        return Tools.TextureGenerator.GenerateLinearTexture(width, false, false, offset => {

            MultiZoneIndicator.ZoneEntry zoneAt = MultiZoneIndicator.GetZoneAtOffset(zones, offset);
            Color resultColor = getIndexColor(zoneAt.Index);

            // Each texel looks 0.07 ahead and blends toward the next zone's color if that point
            // lies in another zone. transitionFactor is 1 at 0.07 before the zone end and 0 at the
            // end: with a zone ending at 0.5, offset 0.465 gives (0.5-0.465)/0.07=0.5, an even
            // mix. Lookahead is skipped where it would reach 1.
            if (offset + transitionWidth < 1)
            {
                MultiZoneIndicator.ZoneEntry zoneAtNext = MultiZoneIndicator.GetZoneAtOffset(zones, offset + transitionWidth);
                if (!ReferenceEquals(zoneAtNext, zoneAt))
                {
                    Color nextColor = getIndexColor(zoneAtNext.Index);
                    float transitionFactor = (zoneAt.Offset - offset) / transitionWidth;
                    resultColor = Color.Lerp(nextColor, resultColor, transitionFactor);
                }
            }

            return resultColor;
        } );
    }

    public override void Initialize(MultiZoneIndicator.IndicatorSettings settings, MultiZoneIndicatorLook.LookSettings look)
    {
        // The base call comes first, since GetZone reads the settings it stores.
        base.Initialize(settings, look);
        MeshFilter meshFilter = ObjectUtils.GetOrAddComponent<MeshFilter>(gameObject);
        MeshRenderer meshRenderer = ObjectUtils.GetOrAddComponent<MeshRenderer>(gameObject);

        meshFilter.mesh = GeomUtils.CreatePlaneMesh(476, 42);
        meshRenderer.material = look.IndicatorMaterial;
        meshRenderer.material.mainTexture = MakeZonesTexture(256, settings.Zones, look);
    }

    protected override Vector3 GetControlledPosition(float value)
    {
        Bounds bounds = renderer.bounds;
        Vector3 center = bounds.center;
        float leftEdge = center.x - bounds.extents.x;
        float xPos = leftEdge + value * bounds.size.x;
        // Uses the same left-edge mapping as the active-zone bar, with z 0.05 below the indicator
        // so the marker does not share its depth.
        return new Vector3(xPos, center.y, transform.position.z - 0.05f);
    }

    void Update()
    {
        // Position starts at -1 in the base class until first set, so nothing is reported before
        // then.
        if (Position >= 0)
        {
            MultiZoneIndicator.ZoneEntry zone = GetZone(Position);

            // Call stay in zone event
            if (zone != null)
            {
                RaiseStayInZone(zone.Index);
            }
        }
    }
}
