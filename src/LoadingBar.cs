/*
 * Sets a sliced bar's width inside its tray from a 0 to 1 fraction.
 */
using UnityEngine;

public class LoadingBar : MonoBehaviour
{
    public tk2dSlicedSprite bar;
    public tk2dSlicedSprite tray;

    public void SetPercent(float percent)
    {
        Vector2 barSize = tray.dimensions;
        // The width runs from 32 at 0 to the tray width at 1; with a 432-wide tray, 0.5 gives 232.
        // Values outside 0 to 1 are not clamped.
        barSize.x = 32 + (barSize.x - 32) * percent;
        bar.dimensions = barSize;
    }
}
