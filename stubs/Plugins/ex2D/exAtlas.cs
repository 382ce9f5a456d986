// Stand-in for the ex2D plugin: exAtlas and exSpriteAnimClip as data.
using System.Collections.Generic;
using UnityEngine;

public class exAtlas : Object
{
    public class Element
    {
        public string name;
        public Rect coords;
    }

    public Element[] elements = new Element[0];

    public int GetIndexByName(string name)
    {
        return System.Array.FindIndex(elements, e => e.name == name);
    }
}

public class exSpriteAnimClip : Object
{
    public class FrameInfo
    {
        public float length;
        public exAtlas atlas;
        public int index;
    }

    public WrapMode wrapMode = WrapMode.Once;
    public float speed = 1f;
    public List<FrameInfo> frameInfos = new List<FrameInfo>();
}
