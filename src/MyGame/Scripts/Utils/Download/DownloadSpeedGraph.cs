/*
 * Draws recent download speeds as a sprite-shape curve. AddSpeedPoint keeps a rolling window of at
 * most pointsCount samples, rescales every sample against the window's maximum and rebakes the
 * mesh. Clear resets the spline to a flat line.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;

public class DownloadSpeedGraph : MonoBehaviour
{
    public SpriteShapeController spriteShapeController;
    public int pointsCount = 100;
    public float width = 1f;
    public TMP_Text downloadSpeedMax;
    public Vector2 size;

    private readonly List<float> downloadSpeeds = new();
    private float maxSpeed;
    
    private void Start()
    {
        Clear();
    }
    
    public void Clear()
    {
        downloadSpeeds.Clear();
        
        spriteShapeController.spline.Clear();
        
        for (var i = 0; i < pointsCount; i++)
        {
            // Points are spaced size.x apart and centred on x = 0; with 100 points and size.x 0.1,
            // x runs from -5 to 4.9.
            spriteShapeController.spline.InsertPointAt(i, new Vector3((i - (pointsCount / 2f)) * size.x, 0, 0));
            spriteShapeController.spline.SetHeight(i, 0);
        }
    }

    public void AddSpeedPoint(float speed)
    {
        // Once the window is full the oldest sample is dropped, so the curve scrolls left by one
        // point.
        if (downloadSpeeds.Count >= pointsCount)
        {
            downloadSpeeds.RemoveAt(0);
        }
        else
        {
            var currentPoints = spriteShapeController.spline.GetPointCount();
            if (currentPoints < pointsCount)
            {
                spriteShapeController.spline.InsertPointAt(currentPoints, new Vector3((currentPoints - (pointsCount / 2f)) * size.x, 0, 0));
            }
        }

        downloadSpeeds.Add(speed);
        // The maximum is recomputed over the window each time, so a peak stops setting the scale
        // once it leaves the window.
        maxSpeed = downloadSpeeds.Max();
        
        downloadSpeedMax.text = $"{Utilities.FormatBytes((long)maxSpeed)}/s";

        UpdateSpriteShape();
    }

    private void UpdateSpriteShape()
    {
        for (var i = 0; i < downloadSpeeds.Count; i++)
        {
            // Height is the ratio to the maximum times size.y squared. For example, 2 MB/s against
            // a 4 MB/s maximum with size.y 3 gives 4.5; an all-zero window stays flat.
            var speedHeight = maxSpeed > 0 ? (downloadSpeeds[i] / maxSpeed) * size.y * size.y : 0;
            spriteShapeController.spline.SetPosition(i, new Vector3((i - (pointsCount / 2f)) * size.x, speedHeight, 0));

            // Only points followed by another sample get the stroke width.
            if (i < downloadSpeeds.Count - 1)
                spriteShapeController.spline.SetHeight(i, width);
        }

        spriteShapeController.BakeMesh();
    }
}
