/*
 * Splits the main camera's view rectangle into world-space cells and hands each rectangle to a
 * caller factory. GenerateCells dispatches on the space type; only UniformDiscreteSpace is
 * handled, and any other type throws ArgumentException. BuildUniformSpaceCells yields the
 * rectangles lazily, row by row from the bottom-left corner.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class DiscreteSpaceUtils
{
	public static Bounds GetDefaultCameraBounds(Camera cam)
	{
		// The depth span is the far clip minus the near clip, measured from the camera's z. The x
		// and y extents come from the orthographic size, so this only makes sense for an
		// orthographic camera.
		float zMin = cam.transform.position.z + cam.nearClipPlane;
		float zMax = cam.transform.position.z + cam.farClipPlane;
		// Example: orthographicSize 5 and aspect 1.6 give a height of 10 and a width of 16.
		float height = cam.orthographicSize * 2f;
		float width = cam.aspect * height;
		Vector3 center = cam.transform.position + new Vector3(0f, 0f, (zMax - zMin) / 2f);
		return new Bounds(center, new Vector3(width, height, Mathf.Abs(zMax - zMin)));
	}

	/// <summary>
	/// Create cells for concrete cell type; cell rect should be specified in world coordinates
	/// </summary>
	public static List<T> GenerateCells<T>(DiscreteSpace space, Func<Rect, T> cellFactory)
	{
		List<T> cells = new List<T>();

		if (space is UniformDiscreteSpace)
		{
			UniformDiscreteSpace uspace = space as UniformDiscreteSpace;
			
			foreach (Rect r in BuildUniformSpaceCells(uspace))
			{
				cells.Add(cellFactory(r));
			}
		}
		else
		{
			throw new ArgumentException("Unsupported space type");
		}

		return cells;
	}

	private static IEnumerable<Rect> BuildUniformSpaceCells(UniformDiscreteSpace uniformSpace)
	{
		Bounds worldBounds = DiscreteSpaceUtils.GetDefaultCameraBounds(Camera.main);

		// The counts round up, so the last column or row may reach past the bounds. A width of
		// 10.5 with cells 2 wide gives 6 columns, ending at 12 past min.x.
		int cellsXCount = Mathf.CeilToInt(worldBounds.size.x / uniformSpace.UniformCellWidth);
		int cellsYCount = Mathf.CeilToInt(worldBounds.size.y / uniformSpace.UniformCellHeight);

		float y = worldBounds.min.y;
		for (int j = 0; j < cellsYCount; ++j)
		{
			float x = worldBounds.min.x;

			for (int i = 0; i < cellsXCount; ++i)
			{
				Rect r = new Rect(x, y, uniformSpace.UniformCellWidth, uniformSpace.UniformCellHeight);
				x += uniformSpace.UniformCellWidth;
				// The yield makes the camera read and the loop run only as the caller enumerates.
				yield return r;
			}
			y += uniformSpace.UniformCellHeight;
		}
	}
}

public abstract class DiscreteSpace
{
}

/// <summary>
/// Concrete implementation of DiscreteSpace for uniform cell case. 
/// I.e. Cell width and cell height are uniform for the whole space
/// </summary>
public class UniformDiscreteSpace : DiscreteSpace
{
	public float UniformCellWidth;
	public float UniformCellHeight;
}
