/*
 * Debug overlay for the touches held by MTInputState.I. OnGUI lists each touch's uid and position,
 * and OnPostRender draws a rectangle-and-cross marker at each touch in pixel coordinates on this
 * camera. A touch seen in Began phase gets a timer of TouchVisTime seconds that Update counts down
 * and removes. While the timer lives, the marker is larger and more yellow, shrinking and fading
 * back to plain red.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug utility draw cross in touch position
/// </summary>
[RequireComponent(typeof(Camera))]
public class TouchDeviceDebugDrawer : MonoBehaviour 
{
    public bool DebugDrawEnabled = true;

    /// <summary>
    /// Seconds a newly begun touch stays highlighted; also the divisor for the highlight ratio.
    /// </summary>
    public float TouchVisTime = 0.085f; 

    private Material m_mtl;

    void Awake()
    {
        m_mtl = new Material(Shader.Find("Shaders/AlphaBlendedColor")); 
    }

    class TouchTimeEntry 
    {
        public int TouchId;
        public float Time;
    } 

    private List<TouchTimeEntry> m_touchTime = new List<TouchTimeEntry>();

    private MTInputState m_multiTouchInput;

    void Start()
    {
        m_multiTouchInput = MTInputState.I;
    }

    void OnGUI()
    {
        if (!DebugDrawEnabled)
        {
            return;
        }

        GUILayout.BeginArea(new Rect(10, 10, 200, Screen.height-20));
        if (m_multiTouchInput != null)
        {
            m_multiTouchInput.Touches.ForEach( (t) => GUILayout.Box( string.Format("[{0}]:[{1}]", t.Uid, t.Position)) );
        }
        
        GUILayout.EndArea();
    }

    void Update()
    {
        var dt = Time.deltaTime;
        m_touchTime.RemoveAll( (e) => 
            {
                e.Time -= dt;
                return e.Time <= 0;
            });
    }

    void OnPostRender()
    {
        if (!DebugDrawEnabled)
        {
            return;
        }

        System.Action<Vector2, TouchTimeEntry> drawTouchMarker = (pos, tt) =>
            {
                Color col = Color.red;
                float size = 60;
                
                if (tt != null) // multi touch mode
                {
                    // The ratio runs from 1 down to 0. At 1 the marker is 100 px with color (1, 1,
                    // 0); at 0.5 it is 80 px with green at 0.5.
                    float lifeRatio = tt.Time / TouchVisTime; 

                    float incSize = lifeRatio * 40;   // max additional size
                    col.g = lifeRatio;

                    size += incSize;
                }

                DrawMarker(col, pos, size, size);
                DrawMarker(Color.green, pos, size + 10, size + 10);
                
                // The cross arms reach the full size on each side of the point, twice the
                // rectangle's half-width.
                float hs = size;
                GL.Begin(GL.LINES);
                GL.Color(col);
                GL.Vertex3(pos.x - hs, pos.y, 0);
                GL.Vertex3(pos.x + hs, pos.y, 0);
                GL.Vertex3(pos.x, pos.y + hs, 0);
                GL.Vertex3(pos.x, pos.y - hs, 0);
                GL.End();
            };

        if (m_mtl != null) 
            m_mtl.SetPass(0);
        // we are on the right coordinates already, rewert unity default camera matrix
        GL.PushMatrix();
        // The pixel matrix makes touch positions map directly to screen pixels.
        GL.LoadPixelMatrix();

        if (m_multiTouchInput != null)
        {
            m_multiTouchInput.Touches.ForEach( (t) => 
                {
                    if (t.Phase == MTInputState.TouchPhase.Began)
                    {
                        m_touchTime.Add(new TouchTimeEntry() { TouchId = t.Uid, Time = TouchVisTime } );
                    }

                    drawTouchMarker(t.Position, m_touchTime.Find( (tt) => tt.TouchId == t.Uid));
                } );
        }

        GL.PopMatrix();
    }

    /// <summary>
    /// Draw an X-like shape at 'p' with color 'c'.
    /// </summary>
    /// <param name="c">Color</param> <param name="p">Position</param> <param name="w">width</param> <param name="h">height</param>
    public static void DrawMarker(Color c, Vector2 p, float w, float h) 
    {
        // Draws the four edges of a w by h rectangle centred on p as separate two-vertex line
        // segments.
        float x0 = p.x - w / 2.0f;    float y0 = p.y - h / 2.0f;
        float x1 = p.x + w / 2.0f;    float y1 = p.y + h / 2.0f;

        GL.Begin(GL.LINES);
        GL.Color(c);

        GL.Vertex3(x1, y1, 0);  GL.Vertex3(x0, y1, 0);
        GL.Vertex3(x0, y1, 0);  GL.Vertex3(x0, y0, 0);
        GL.Vertex3(x0, y0, 0);  GL.Vertex3(x1, y0, 0);
        GL.Vertex3(x1, y0, 0);  GL.Vertex3(x1, y1, 0);

        GL.End();
    }
}
