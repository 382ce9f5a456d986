// Stand-in for the ex2D plugin: exSpriteAnimation (timed frames of its clips shown on the exSprite).
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(exSprite))]
public class exSpriteAnimation : MonoBehaviour
{
    public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();

    exSpriteAnimClip current;
    float time;

    exSpriteAnimClip Find(string name)
    {
        return animations.Find(clip => clip != null && clip.name == name);
    }

    public void Play(string name)
    {
        current = Find(name);
        time = 0f;
        Show(current, 0);
    }

    public void Stop()
    {
        current = null;
        time = 0f;
    }

    public bool IsPlaying(string name)
    {
        return current != null && (string.IsNullOrEmpty(name) || current.name == name);
    }

    public void SetFrame(string name, int index)
    {
        Show(Find(name), index);
    }

    void Show(exSpriteAnimClip clip, int index)
    {
        exSprite sprite = GetComponent<exSprite>();
        if (clip != null && sprite != null && index >= 0 && index < clip.frameInfos.Count)
        {
            sprite.SetSprite(clip.frameInfos[index].atlas, clip.frameInfos[index].index, false);
        }
    }

    void Update()
    {
        if (current == null)
        {
            return;
        }
        float length = 0f;
        current.frameInfos.ForEach(f => length += f.length);
        time += Time.deltaTime * current.speed;
        float t = time;
        if (time >= length)
        {
            if (current.wrapMode == WrapMode.Loop && length > 0f)
            {
                t = time % length;
            }
            else if (current.wrapMode == WrapMode.PingPong && length > 0f)
            {
                t = time % (2f * length);
                t = t < length ? t : 2f * length - t;
            }
            else
            {
                Show(current, current.frameInfos.Count - 1);
                if (current.wrapMode != WrapMode.ClampForever)
                {
                    current = null;
                }
                return;
            }
        }
        int index = 0;
        float end = current.frameInfos[0].length;
        while (index < current.frameInfos.Count - 1 && t >= end)
        {
            end += current.frameInfos[++index].length;
        }
        Show(current, index);
    }
}
