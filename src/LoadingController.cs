/*
 * Runs in the intermediate loading scene: it frees unused assets, waits
 * MainController.garbageCollectTime seconds, then asks MainController to add the pending scene and
 * destroys its own object.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class LoadingController : MonoBehaviour
{
	MainController mainController;
	void Start ()
	{
        mainController = FindObjectOfType(typeof(MainController)) as MainController;
        StartCoroutine(LoadNext());
	}

	IEnumerator LoadNext()
	{
        Resources.UnloadUnusedAssets();

        // The unload is not awaited; the next scene is only added after this fixed wait in scaled
        // time.
        yield return new WaitForSeconds(mainController.garbageCollectTime);
        
        mainController.LoadNextSceneComplete();
        Destroy(gameObject);
    }
}
