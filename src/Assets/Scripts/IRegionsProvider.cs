/*
 * Supplies rectangles; UniformSpaceProvider returns its ClosedRegions array.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IRegionsProvider
{
    IEnumerable<Rect> GetRegions();
}
