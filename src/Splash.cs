using UnityEngine;
using System.Collections;

/// <summary>
/// The opening splash in the Init scene. MainController calls Go once its first fade-in is done;
/// after showTime the splash fades out to the Title scene, and MainController destroys it when
/// that fade-out ends.
/// </summary>
public class Splash : MonoBehaviour
{
	public float showTime = 2f;

	public void Go()
	{
		StartCoroutine(Show());
	}

	IEnumerator Show()
	{
		yield return new WaitForSeconds(showTime);

		MainController mainController = FindObjectOfType(typeof(MainController)) as MainController;
		// The first load goes straight to Title without the Loading scene; TitleUIManager clears
		// the flag again.
		mainController.firstLoad = true;
		mainController.FadeOutToScene("Title");
	}
}
