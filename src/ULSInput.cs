/*
 * Wraps Unity timing and input for UI use. A static clock measures frame time that ignores the
 * timescale. An input wrapper passes Unity's touch, mouse, axis and key values through only while
 * CaptureInputs is false; otherwise it returns zero, false or empty values. Small components blink
 * a renderer or hold an integer. The clock keeps its state in static fields, so Init should run
 * before the first Update, and Update should run once per frame to keep deltaTime current.
 */
using UnityEngine;
using Ionic.Zlib;


/// <summary>
/// UI time source that ignores the timescale.
/// </summary>
public static class tk2dUITime
{
    private static double lastRealTime;
    /// <summary>
    /// Starts at one sixtieth of a second, so deltaTime has a value before Init or Update has run.
    /// </summary>
    private static float _deltaTime = 0.016666668f;
       
    public static float deltaTime {
        get {
            return _deltaTime;
        }
    }
    
    public static void Init()
    {
        lastRealTime = Time.realtimeSinceStartup;
        _deltaTime = Time.maximumDeltaTime;
    }
    
    public static void Update()
    {
        float realTime = Time.realtimeSinceStartup;
		
        // Near a zero timescale, Time.deltaTime is close to zero, so real elapsed time is used
        // instead, capped at one fifteenth of a second; a two second pause gives 0.0667.
        if (Time.timeScale < 0.001f) {
            _deltaTime = Mathf.Min(0.06666667f, (float)(realTime - lastRealTime));
        } else {
            // Dividing undoes the scaling: at timeScale 0.5 with Time.deltaTime 0.008, the result
            // is 0.016.
            _deltaTime = Time.deltaTime / Time.timeScale;
        }
        // Set in both branches, so the paused branch measures only the gap since the previous
        // frame.
        lastRealTime = realTime;
    }
}

public struct tk2dUITouch {
    public const int MOUSE_POINTER_FINGER_ID = 9999;
    /// <summary>
    /// Chaining to this() is needed before a struct constructor can assign its auto-properties in
    /// older C# versions.
    /// </summary>
    public tk2dUITouch( TouchPhase _phase, int _fingerId, Vector2 _position, Vector2 _deltaPosition, float _deltaTime ) : this() {
        this.phase = _phase;
        this.fingerId = _fingerId;
        this.position = _position;
        this.deltaPosition = _deltaPosition;
        this.deltaTime = _deltaTime;
    }
    public tk2dUITouch( Touch touch ) : this()
    {
        this.phase = touch.phase;
        this.fingerId = touch.fingerId;
        this.position = touch.position;
        this.deltaPosition = touch.deltaPosition;
        this.deltaTime = touch.deltaTime;
    }

    public TouchPhase phase { get; private set; }
    public int fingerId { get; private set; }
    public Vector2 position { get; private set; }
    public Vector2 deltaPosition { get; private set; }
    public float deltaTime { get; private set; }
    public override string ToString() {
        return phase.ToString() + "," + fingerId + "," + position + "," + deltaPosition + "," + deltaTime;
    }
}
/// <summary>
/// Cursor display-er
/// </summary>
public class ULSCursor : MonoBehaviour
{
    private float delay = 0.25f;

    // Use this for initialization
    void OnEnable()
    {
        renderer.enabled = true;
        // Resetting here makes each enable start visible for a full interval.
        delay = 0.25f;
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down scaled time, so blinking stops while the timescale is zero.
        if( delay > 0.0f )
        {
            delay -= Time.deltaTime;
        }
        else
        {
            delay = 0.25f;
            if( renderer.enabled )
            {
                renderer.enabled = false;
            }
            else
            {
                renderer.enabled = true;
            }
        }
    }
}

/// <summary>
/// Simple ID holder component
/// </summary>
public class ULSID : MonoBehaviour
{
    public int ID;
}

/// <summary>
/// Input class that respects if the Input can occur or not before returning its values
/// </summary>
public class ULSInput
{
    /// <summary>
    /// When true, every wrapper below returns a neutral value instead of reading Input.
    /// </summary>
    public static bool CaptureInputs = false;
    public static int touchCount { 
        get { 
            if (CaptureInputs)
                return 0;
            return Input.touchCount; 
        } 
    }
    public static Touch[] touches(){ 
        if (CaptureInputs)
            return new Touch[0]; 
        return Input.touches; 
    }
    public static Touch GetTouch( int touch ) { 
        // Returns a default Touch for any index while captured.
        if (CaptureInputs)
            return new Touch();
        return Input.GetTouch( touch ); 
    }
    public static Vector3 mousePosition{ 
        get { 
            if (CaptureInputs)
                return Vector3.zero;
            return Input.mousePosition; 
        } 
    }
    public static bool GetMouseButton( int btn ) {
        if( CaptureInputs )
            return false; 
        return Input.GetMouseButton( btn ); }

    public static bool GetMouseButtonDown(int btn) {
        if (CaptureInputs)
            return false; 
        return Input.GetMouseButtonDown( btn );}

    public static bool GetMouseButtonUp(int btn) {
        if (CaptureInputs)
            return false; 
        return Input.GetMouseButtonUp( btn );}

    public static float GetAxis (string axis) {
        if( CaptureInputs )
            return 0.0f; 
        return Input.GetAxis( axis );}
    
    public static bool GetKey (KeyCode kc) {
        if( CaptureInputs )
            return false; 
        return Input.GetKey( kc );}

    public static bool GetKeyDown (KeyCode kc) { 
        if( CaptureInputs )
            return false; 
        return Input.GetKeyDown( kc ); }

    public static bool GetKeyUp (KeyCode kc) { 
        if( CaptureInputs )
            return false; 
        return Input.GetKeyUp( kc ); }
}
