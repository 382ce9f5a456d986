// Stand-in for the NGUI plugin: the widgets as data (UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot, UIScrollBar).
using UnityEngine;

/// <summary>
/// These widgets only hold values and draw nothing, unlike NGUI's, which render.
/// </summary>
public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
    float mAlpha = 1f;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}

public class UIScrollBar : MonoBehaviour
{
    float mValue, mSize = 1f;

    public float alpha = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); }
    }

    public float barSize
    {
        get { return mSize; }
        set { mSize = Mathf.Clamp01(value); }
    }
}
