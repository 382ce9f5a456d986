/*
 * Keeps the object wandering between random points in 2D. Each move takes a grid of rectangular
 * cells from a space provider, drops every cell that overlaps a closed region from the filter,
 * picks one remaining cell at random and moves at a fixed speed to a random point inside it.
 * iTween's completion message calls MoveDone, which starts the next move, so the loop begun in
 * Start runs indefinitely. The provider and filter are looked up on the assigned objects or, when
 * those are unassigned, on this object. The cell grid is built once and cached, but the filter's
 * regions are queried again on every move.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomizedMotion : MonoBehaviour
{
    public GameObject SpaceProvider;
    public GameObject SpaceFilter;

    private List<Rect> m_spaceCells;
    private Vector2 m_lastPoint = Vector3.zero;
    private Vector2 m_targetPoint = Vector3.zero;

    private void Start()
    {
        MoveToNextPoint();
    }

    private IDiscreteSpaceProvider GetSpaceProvider()
    {
        // An unassigned SpaceProvider makes the lookup use this GameObject instead.
        return (SpaceProvider == null) ? ObjectUtils.GetInterface<IDiscreteSpaceProvider>(gameObject) : ObjectUtils.GetInterface<IDiscreteSpaceProvider>(SpaceProvider);
    }

    private IRegionsProvider GetSpaceFilter()
    {
        return (SpaceFilter == null) ? ObjectUtils.GetInterface<IRegionsProvider>(gameObject) : ObjectUtils.GetInterface<IRegionsProvider>(SpaceFilter);
    }

    private List<Rect> GetSpaceCells()
    {
        // Built on first use only; if no provider is found, an empty list is cached and later
        // provider changes are not seen.
        if (m_spaceCells == null)
        {
            // The identity factory keeps each generated cell as the plain rectangle.
            System.Func<Rect, Rect> rectFactory = (rect) => rect;
            IDiscreteSpaceProvider spaceProvider = GetSpaceProvider();
            
            m_spaceCells = (spaceProvider == null) ? new List<Rect>() : DiscreteSpaceUtils.GenerateCells(spaceProvider.GetSpace(), rectFactory);
        }

        return m_spaceCells;
    }

    private static void RebuildPriorityCellsStack(Stack<List<Rect>> cellsStack, System.Predicate<Rect> filter)
    {
        List<Rect> lastCellsList = cellsStack.Peek();
        List<Rect> filteredCells = new List<Rect>();

        lastCellsList.RemoveAll((r) =>
        {
            bool matches = filter(r);

            if (matches == true)
            {
                filteredCells.Add(r);
            }

            return matches;
        });

        if (filteredCells.Count > 0)
        {
            cellsStack.Push(filteredCells);
        }
    }

    private static Vector2 ChooseRandomCellPoint(Rect r)
    {
        // The float overload includes both bounds, so a cell spanning x 0..100 can yield exactly 0
        // or 100 and points may lie on the border.
        return new Vector2(Random.Range(r.xMin, r.xMax), Random.Range(r.yMin, r.yMax));
    }

    private Vector2 ChooseNewPoint()
    {
        // Works on a copy so that RemoveAll below leaves the cached cells intact.
        List<Rect> availableCells = new List<Rect>(GetSpaceCells());
        IRegionsProvider filter = GetSpaceFilter();

        if (filter != null)
        {
            IEnumerable<Rect> closedRegions = filter.GetRegions();

            availableCells.RemoveAll((cellRect) => DismissCell(cellRect, closedRegions) );
        }

        // The integer overload excludes the upper bound, giving 0..Count-1, so at least one cell
        // must survive filtering here.
        int randomIndex = Random.Range(0, availableCells.Count);
        Rect cell = availableCells[randomIndex];

        return ChooseRandomCellPoint(cell);
    }

    private void MoveToNextPoint()
    {
        // The conversion to Vector2 drops z; the last and target points are kept only for the
        // gizmo line.
        m_lastPoint = transform.position;
        m_targetPoint = ChooseNewPoint();

        iTween.MoveTo(gameObject, Utils.Hash
        (
            "position", new Vector3(m_targetPoint.x, m_targetPoint.y, transform.position.z),
            "speed", 200,
            "easetype", iTween.EaseType.linear,
            "oncomplete", "MoveDone",
            "oncompletetarget", gameObject
        ));
    }

    private void MoveDone()
    {
        MoveToNextPoint();
    }

    private static bool DismissCell(Rect cell, IEnumerable<Rect> closedRegions)
    {
        // A null region set means there is no filter, so no cell is dismissed.
        if (closedRegions == null)
        {
            return false;
        }

        foreach (Rect closedRect in closedRegions)
        {
            // One overlapping closed region is enough to dismiss the cell.
            if (MathUtils.RectanglesIsOverlap(closedRect, cell) == true)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws the main camera bounds, every cell (filled red when dismissed, white wire otherwise),
    /// the closed regions, and a yellow line from the last point to the current target.
    /// </summary>
    private void OnDrawGizmos()
    {
        Bounds cameraBounds = DiscreteSpaceUtils.GetDefaultCameraBounds(Camera.main);
        Gizmos.DrawWireCube(cameraBounds.center, cameraBounds.size);

        IDiscreteSpaceProvider spaceProvider = GetSpaceProvider();
        IRegionsProvider spaceFilter = GetSpaceFilter();

        IEnumerable<Rect> closedRects = (spaceFilter == null) ? null : spaceFilter.GetRegions();

        if (spaceProvider != null)
        {
            List<Rect> cells = GetSpaceCells();

            foreach (Rect rect in cells)
            {
                if (DismissCell(rect, closedRects) == true)
                {
                    Gizmos.color = new Color(1f, 0f, 0f, 0.25f);
                    Gizmos.DrawCube(rect.center, new Vector3(rect.width, rect.height, 1));
                }
                else
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawWireCube(rect.center, new Vector3(rect.width, rect.height, 1));
                }
            }
        }

        if (spaceFilter != null)
        {
            Gizmos.color = new Color(1f, 0f, 0f, 0.4f);

            foreach (Rect r in closedRects)
            {
                Gizmos.DrawCube(r.center, new Vector3(r.width, r.height, 1f));
            }
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(new Vector3(m_lastPoint.x, m_lastPoint.y, transform.position.z), new Vector3(m_targetPoint.x, m_targetPoint.y, transform.position.z));
    }
}
