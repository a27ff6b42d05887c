/*
 * Holds a pasture's bounds, corner cells, ideal animal count, current animals and outline. It
 * fades the outline's alpha in while hovered and out after a delay once hover ends.
 * StartFaderRoutine starts LineFader repeating every 0.04 s, and only does so the first time it is
 * called on an instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pasture : MonoBehaviour
{
    public Bounds pastureBounds;
    public LineRenderer pastureOutline;
    public int idealAnimalAmount = 2;
    public Vector2Int topLeft = Vector2Int.zero;
    public Vector2Int topRight = Vector2Int.zero;
    public Vector2Int bottomLeft = Vector2Int.zero;
    public Vector2Int bottomRight = Vector2Int.zero;
    public bool hovered;
    public List<Transform> currentAnimals = new List<Transform>();

    private bool startedFader;
    private float delayTime;
    private float repeatRate = 0.04f;
    private float baseDelayTime = 1f;
    public void StartFaderRoutine()
    {
        if(!startedFader)
        {
            InvokeRepeating("LineFader", 0f, repeatRate);
            startedFader = true;
            delayTime = baseDelayTime;
        }
    }
    private void LineFader()
    {
        if(hovered)
        {
            Color newStart = pastureOutline.startColor;
            if(newStart.a < 1)
            {
                // Each tick adds 0.04 / 0.2 = 0.2, so a fully transparent outline reaches full
                // alpha in five ticks, about 0.2 s.
                newStart.a += repeatRate / 0.2f;
                if(newStart.a > 1)
                {
                    newStart.a = 1;
                }
                pastureOutline.startColor = newStart;
            }
            Color newEnd = pastureOutline.endColor;
            if(newEnd.a < 1)
            {
                newEnd.a += repeatRate / 0.2f;
                if (newEnd.a > 1)
                {
                    newEnd.a = 1;
                }
                pastureOutline.endColor = newEnd;
            }
            // Hovering refills the delay, so fading out begins only after 25 ticks, about one
            // second, without hover.
            delayTime = baseDelayTime;
            return;
        }
        if(delayTime > 0)
        {
            delayTime -= repeatRate;
            return;
        }
        Color newStart2 = pastureOutline.startColor;
        if (newStart2.a > 0)
        {
            // Each tick removes 0.04 / 0.4 = 0.1, so a fully opaque outline fades out in ten
            // ticks, about 0.4 s.
            newStart2.a -= repeatRate / 0.4f;
            if (newStart2.a < 0)
            {
                newStart2.a = 0;
            }
            pastureOutline.startColor = newStart2;
        }
        Color newEnd2 = pastureOutline.endColor;
        if (newEnd2.a > 0)
        {
            newEnd2.a -= repeatRate / 0.4f;
            if (newEnd2.a < 0)
            {
                newEnd2.a = 0;
            }
            pastureOutline.endColor = newEnd2;
        }
    }
}
