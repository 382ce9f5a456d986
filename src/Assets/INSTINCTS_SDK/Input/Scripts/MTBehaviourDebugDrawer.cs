/*
 * Debug overlay drawn with GL after this camera renders, in pixel coordinates: white axes through
 * the screen centre, a grid moved by the latest MTBehaviour transform, and a square marker and
 * crosshair for each device touch. Each TransformUpdated is re-based so the gesture matrix acts
 * around the screen centre. The grid and touch drawing run only while DebugDrawEnabled is set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(AutoSubscriber))]
public class MTBehaviourDebugDrawer : MonoBehaviour
{
	private Material m_mtl;

	private Matrix4x4 m_transform = Matrix4x4.identity;

	public bool DebugDrawEnabled = true;
	public Vector2 RectSize = new Vector2 (400, 400);

	[GEvents.EventHandler]
	private void HandleTransformUpdated(MTBehaviour.TransformUpdated ev)
	{
		// The gesture matrix applies first and the shift to the screen centre second, so on a
		// 1920x1080 screen an identity gesture centres the grid at (960,540).
		Matrix4x4 t0 = Matrix4x4.TRS(new Vector3(Screen.width / 2f, Screen.height / 2f, 0), Quaternion.identity, Vector3.one);
		
		m_transform = t0 * ev.CurrentMatrix;
	}

	private void Awake()
	{
		// Material set as the active pass before all GL drawing in OnPostRender.
		m_mtl = new Material(Shader.Find("Shaders/AlphaBlendedColor"));

	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(10, 10, 200, Screen.height - 20));

		
		GUILayout.EndArea();
	}

	private void OnPostRender()
	{
		if (!DebugDrawEnabled)
		{
			return;
		}

		

		m_mtl.SetPass(0);
		// The pixel matrix maps GL vertices to screen pixels from the bottom-left corner, the same
		// space as Touch.position.
		GL.LoadPixelMatrix();
		// Axes are drawn before MultMatrix so they stay untransformed, and PopMatrix restores the
		// matrix before the touch markers.
		GL.PushMatrix();

		DrawWorldAxis();

		GL.MultMatrix(m_transform);
        
		DrawTransformedGrid();

		GL.PopMatrix();

		Color[] touchColors = new Color[]
		{
			Color.red,
			Color.green,
			Color.blue,
		};

		int idx = 0;
		foreach (Touch t in Input.touches)
		{
			// Touches beyond the third all reuse the last colour, blue.
			Color c = idx > (touchColors.Length - 1) ? touchColors[touchColors.Length - 1] : touchColors[idx];
			idx++;

			DrawMarker(c, t.position, 60f, 60f);
			// A slightly larger outer square in a darker shade; multiplying a Color by 0.7 also
			// scales its alpha.
			DrawMarker(c * 0.7f, t.position, 70f, 70f);

			float s = 60f;
			GL.Begin(GL.LINES);
			GL.Color(c);
			GL.Vertex3(t.position.x - s, t.position.y, 0);
			GL.Vertex3(t.position.x + s, t.position.y, 0);
			GL.Vertex3(t.position.x, t.position.y + s, 0);
			GL.Vertex3(t.position.x, t.position.y - s, 0);
			GL.End();

		}
	}



	public static void DrawWorldAxis()
	{
		GL.Begin(GL.LINES);
		GL.Color(Color.white);

		GL.Vertex3(Screen.width / 2f, 0, 0);
		GL.Vertex3(Screen.width / 2f, Screen.height, 0);

		GL.Vertex3(0, Screen.height / 2, 0);
		GL.Vertex3(Screen.width, Screen.height / 2, 0);

		GL.End();
	}

	/// <summary>
	/// Outlines a w-by-h axis-aligned rectangle centred on p as four line segments.
	/// </summary>
	public static void DrawMarker(Color c, Vector2 p, float w, float h)
	{
		float xmin = p.x - w / 2f;
		float ymin = p.y - h / 2f;

		float xmax = p.x + w / 2f;
		float ymax = p.y + h / 2f;

		GL.Begin(GL.LINES);
		GL.Color(c);

		GL.Vertex3(xmax, ymax, 0);
		GL.Vertex3(xmin, ymax, 0);

		GL.Vertex3(xmin, ymax, 0);
		GL.Vertex3(xmin, ymin, 0);

		GL.Vertex3(xmin, ymin, 0);
		GL.Vertex3(xmax, ymin, 0);

		GL.Vertex3(xmax, ymin, 0);
		GL.Vertex3(xmax, ymax, 0);

		GL.End();
	}
	

	public void DrawTransformedGrid()
    {
		float w = RectSize.x;
		float h = RectSize.y;
		// With six splits and width 400, vertical lines sit at -200, -133.3, -66.7, 0, 66.7 and
		// 133.3, each running 10 px past the edges; the closing edge at +200 comes from the
		// DrawMarker call below.
		int splitCount = 6;

		float p_x = -w / 2f;
		float p_y = -h / 2f;

		float dx = w / splitCount;
		float dy = h / splitCount;

		GL.Begin(GL.LINES);
		GL.Color(Color.green * 0.5f);

		for (int i = 0; i < splitCount; i++)
		{
			GL.Vertex3(p_x, -h / 2f - 10f, 0);
			GL.Vertex3(p_x, h / 2f + 10f, 0);

			GL.Vertex3(-w / 2f - 10f, p_y, 0);
			GL.Vertex3(w / 2f + 10f, p_y, 0);
			
			p_x += dx;
			p_y += dy;
		}


		

		GL.End();

		DrawMarker(Color.green, Vector2.zero, w, h);
    }

	/// <summary>
	/// Outlines r starting at its (x, y) corner and running by width and height.
	/// </summary>
	private static void DrawRect(Rect r, Color c)
	{
		GL.Begin(GL.LINES);

		GL.Color(c);
		GL.Vertex3(r.x, r.y, 0);
		GL.Vertex3(r.x + r.width, r.y, 0);

		GL.Vertex3(r.x + r.width, r.y, 0);
		GL.Vertex3(r.x + r.width, r.y + r.height, 0);

		GL.Vertex3(r.x + r.width, r.y + r.height, 0);
		GL.Vertex3(r.x, r.y + r.height, 0);
		
		GL.Vertex3(r.x, r.y + r.height, 0);
		GL.Vertex3(r.x, r.y, 0);

		GL.End();
	}

	private static void DrawAngle()
    {
		if (Input.touchCount != 2)
		{
			return;
		}


		// Both vectors are normalized from the screen origin, so they show the directions of the
		// first touch's previous and current positions, drawn 150 and 100 px long.
		Vector2 prevTouchDir = Input.touches[0].position - Input.touches[0].deltaPosition;
		Vector2 touchDir = Input.touches[0].position;

		prevTouchDir = prevTouchDir.normalized;
		touchDir = touchDir.normalized;

		GL.Begin(GL.LINES);
		
		GL.Color(Color.blue);
		GL.Vertex3(0, 0, 0);
		GL.Vertex(prevTouchDir * 150f);

		GL.Color(Color.red);
		GL.Vertex3(0, 0, 0);
		GL.Vertex(touchDir * 100f);

		GL.End();
	}
}
