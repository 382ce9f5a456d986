/*
 * Draws a dotted line between two points from a pool of textured unit quads. SetLine does nothing
 * if the endpoints are unchanged. Otherwise ClearLine returns every shown dot to the free stack,
 * and SetLine walks from pos1 to pos2, taking dots from GetDotObject. At each dot it asks the
 * caller's function for size and colour from the fraction of the line covered, then steps ahead by
 * that size plus SpaceBetweenDots. Awake must run before any dot is made, because it builds the
 * shared mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DotedLineDrawer : MonoBehaviour
{
	public float SpaceBetweenDots = 5f;
	public Color DotColor = Color.white;
	public Color DotBorderColor = Color.black;
	public float DotBorderWidth = 0.25f; 
	public Material DotMaterial;
	public Texture DotTexture;
	Material m_mtl;
	Mesh m_mesh;

	/// <summary>
	/// Inactive dots kept for reuse; GetDotObject pops from here before creating new ones.
	/// </summary>
	Stack<GameObject> m_freeDots = new Stack<GameObject>();
	/// <summary>
	/// Dots currently shown; ClearLine moves all of them back to m_freeDots.
	/// </summary>
	List<GameObject> m_usedDots = new List<GameObject>();

	/// <summary>
	/// Endpoints of the last drawn line, so a repeated SetLine call skips the rebuild. Both start
	/// at zero, so SetLine(zero, zero) on a fresh drawer draws nothing.
	/// </summary>
	Vector3 m_lastPoint1 = Vector3.zero;
	Vector3 m_lastPoint2 = Vector3.zero;

	void Awake()
	{
		if (DotTexture == null)
		{
			// A radial texture is generated from the dot colours only when none is assigned in the
			// inspector.
			DotTexture = Tools.TextureGenerator.CreateRadialTextureWithBorder(64, DotColor, DotBorderWidth, DotBorderColor, true, false);
		}
		m_mtl = new Material(DotMaterial);
		m_mtl.mainTexture = DotTexture;
		// One unit plane shared by every dot; SetDot gives each dot its size through localScale.
		m_mesh = GeomUtils.CreatePlaneMesh(1f, 1f);
	}

	GameObject GetDotObject()
	{
		GameObject dotObj = null;
		if (m_freeDots.Count == 0)
		{
			dotObj = new GameObject("dot", typeof(MeshFilter), typeof(MeshRenderer));
			// Parenting keeps the dots under this object, so they move and are destroyed with it.
			dotObj.transform.parent = transform;
			dotObj.GetComponent<MeshFilter>().mesh = m_mesh;
			dotObj.renderer.material = DotMaterial;
			if (DotTexture != null)
			{
				dotObj.renderer.material.mainTexture = DotTexture;
			}
		}
		else
		{
			dotObj = m_freeDots.Pop();
		}
		dotObj.SetActiveRecursively(true);
		m_usedDots.Add(dotObj);
		return dotObj;
	}

	public void ClearLine()
	{
		foreach (GameObject o in m_usedDots)
		{
			o.SetActiveRecursively(false);
			m_freeDots.Push(o);
		}
		m_usedDots.Clear();
		m_lastPoint1 = m_lastPoint2 = Vector3.zero;
	}

	void SetDot(GameObject o, float sz, Color c)
	{
		o.transform.localScale = new Vector3(sz, sz, 1f);
		o.renderer.material.color = c;
	}


	// values must be clamped
	public struct DotParam
	{
		/// <summary>
		///  dot sphere size
		/// </summary>
		public float DotSize;

		/// <summary>
		/// dot color
		/// </summary>
		public Color DotColor;
	}

	/// <summary>
	/// Builds a dot function that shrinks and fades the dots toward pos2. With minSize 10, maxSize
	/// 40 and d = 0.25, invD is 0.75, so the size is 30 and alpha is 0.75. At d = 0 alpha is capped
	/// at 0.9 and the size is 40. At d = 1 the size falls to 0 and is raised to 10, and alpha is 0.
	/// </summary>
	public static System.Func<float, DotParam> DefaultLine(float minSize, float maxSize, Color c)
	{
		System.Func<float, DotParam> result = (float d) =>
		{
			// d \in [0,1]
			float invD = 1f - d;
			float nsz = maxSize * invD;
			if (nsz < minSize)
				nsz = minSize;

			if (invD > 0.9f) invD = 0.9f;
			Color nc = c;
			nc.a = invD;
			return new DotParam
			{
				DotSize = nsz,
				DotColor = nc
			};
		};

		return result;
	}

	/// <summary>
	/// Sets the dotted line
	/// </summary>
	/// <param name="pos1">
	/// Line start point
	/// </param>
	/// <param name="pos2">
	/// Line end point
	/// </param>
	/// <param name="dotData">
	/// Gives dot parameters for the relative position along the line
	/// </param>
	public void SetLine(Vector3 pos1, Vector3 pos2, System.Func<float, DotParam> dotData)
	{
		// Check for pos1, pos2 changes
		if (m_lastPoint1 == pos1 && m_lastPoint2 == pos2)
		{
			// Line position not change
			return;
		}

		ClearLine();
		m_lastPoint1 = pos1;
		m_lastPoint2 = pos2;
		Vector3 delta = pos2 - pos1;
		float totalLen = delta.magnitude;
		Vector3 stepVec = delta.normalized;
		Vector3 nextPos = pos1;
		float curLen = 0;
		do
		{
			GameObject dotObj = GetDotObject();
			dotObj.transform.position = nextPos;
			curLen = (nextPos - pos1).magnitude;
			DotParam dotParam = dotData.Invoke(totalLen > 0f ? curLen / totalLen : 0f);
			float sz = dotParam.DotSize;
			// SetLine enforces a 10-unit floor whatever the function returns, so each step is at
			// least 10 plus SpaceBetweenDots.
			if (sz < 10f)
				sz = 10f;
			SetDot(dotObj, sz, dotParam.DotColor);
			// The last step snaps to pos2, so the end point always gets a dot. Example: a 30-long
			// line with spacing 5 and size 10 gives dots at 0 and 15 (15 + 15 is not under 30),
			// then at 30, where curLen reaches totalLen and the loop ends. When pos1 equals pos2,
			// one dot is drawn with d = 0.
			nextPos = (curLen + sz + SpaceBetweenDots < totalLen) ? nextPos + stepVec * ((sz + SpaceBetweenDots)) : pos2;
		} while(curLen < totalLen);
	}
}
