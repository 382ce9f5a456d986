// Stand-in for the ex2D plugin: exSprite and exSpriteFont as data.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class exSprite : MonoBehaviour
{
    public Color color = Color.white;
    public float width;
    public float height;
    public Vector2 scale = Vector2.one;
    public exAtlas atlas;
    public int index = -1;
    public bool customSize;

    /// <summary>
    /// Only stores atlas and index; checkVisible is ignored and no mesh is rebuilt.
    /// </summary>
    public void SetSprite(exAtlas atlas, int index, bool checkVisible)
    {
        this.atlas = atlas;
        this.index = index;
    }
}

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class exSpriteFont : MonoBehaviour
{
    public string text = "";
    public Color topColor = Color.white;
    public Color botColor = Color.white;
    public Color outlineColor = Color.black;
    public Vector2 scale = Vector2.one;
}
