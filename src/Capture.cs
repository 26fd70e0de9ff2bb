/*
 * Takes one-shot square screenshots: while path is set, the camera clears to captureColor, and
 * after rendering, a centred square is saved to path as a PNG, then path is cleared.
 */
using System.IO;
using UnityEngine;

public class Capture : MonoBehaviour
{
    public Color normalColor;
    public Color captureColor;

    [HideInInspector]
    public string path = string.Empty;

    void LateUpdate ()
    {
        if ( path != string.Empty )
        {
            camera.backgroundColor = captureColor;
        }
        else
        {
            camera.backgroundColor = normalColor;
        }
    }

    void OnPostRender ()
    {
        if ( path != string.Empty )
        {
            // With a 1080-pixel-high screen the square is 1060 pixels, offset 10 pixels vertically
            // and centred horizontally.
            int size = Screen.height - 20;
            var texture = new Texture2D( size, size );
            texture.ReadPixels( new Rect( ( Screen.width - size ) / 2, (Screen.height - size ) / 2, size, size ), 0, 0 );
            texture.Apply();
            
            var data = texture.EncodeToPNG();
            Destroy( texture );
            File.WriteAllBytes( path, data );

            path = string.Empty;
        }
    }
}
