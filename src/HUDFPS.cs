using UnityEngine;

public class HUDFPS : MonoBehaviour
{
  public float updateInterval = 0.5f;
  private float accum   = 0; // FPS accumulated over the interval
  private int   frames  = 0; // Frames drawn over the interval
  private float timeleft;    // Left time for current interval
    
  void Start()
  {
    timeleft = updateInterval;
  }
    
  void Update()
  {
    timeleft -= Time.deltaTime;
    // Averages per-frame rates rather than frames over time, e.g. frames of 0.02 s and 0.04 s give
    // (50+25)/2 = 37.5. A timeScale of 0 reads as 0 FPS.
    accum += Time.timeScale/Time.deltaTime;
    ++frames;
        
    // Interval ended - update GUI text and start new interval
    if( timeleft <= 0.0 )
    {               
      // display two fractional digits (f2 format)
      float fps = accum/frames;
      gameObject.GetComponent<tk2dTextMesh>().text = System.String.Format("{0:F2} FPS",fps);         
      // Below 10 is red, below 30 yellow, otherwise green.
      if(fps < 10){
        gameObject.GetComponent<tk2dTextMesh>().color = Color.red;
      }else if(fps < 30){
        gameObject.GetComponent<tk2dTextMesh>().color = Color.yellow;
      }else{
        gameObject.GetComponent<tk2dTextMesh>().color = Color.green;
      }
      timeleft = updateInterval;
      accum = 0.0F;
      frames = 0;
      
      // tk2dTextMesh rebuilds its mesh only when Commit is called.
      gameObject.GetComponent<tk2dTextMesh>().Commit();
    }
  }
}
