/*
 * Each GetSpace call builds a new UniformDiscreteSpace with CellWidth by CellHeight cells (128 by
 * 128 unless set), and GetRegions returns the ClosedRegions array itself, empty by default.
 */
using UnityEngine;
using System.Collections.Generic;

public class UniformSpaceProvider : MonoBehaviour, IDiscreteSpaceProvider, IRegionsProvider
{
    public float CellWidth = 128;
    public float CellHeight = 128;
    public Rect[] ClosedRegions = new Rect[0];

    public DiscreteSpace GetSpace()
    {
        return new UniformDiscreteSpace { UniformCellWidth = CellWidth, UniformCellHeight = CellHeight };
    }

    public IEnumerable<Rect> GetRegions()
    {
        return ClosedRegions;
    }
}
