/*
 * Splash scene: loads scene 1 in the background without activating it, then after 5 seconds or a
 * touch or one of the listed keys fades in a tagged black GUITexture and activates the loaded
 * scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

using System.Collections.Generic;



public class finishscene : MonoBehaviour
{

	private GUITexture blackScreen;
	private bool called;
	float alpha;

	AsyncOperation asyncScene;

	void Start()
	{
		asyncScene = SceneManager.LoadSceneAsync(1);
		// Activation waits until Fade finishes.
		asyncScene.allowSceneActivation = false;

		FB.Init( OnInitComplete);
	}

	void Awake()
	{
		blackScreen = GameObject.FindWithTag("BlackScreen").GetComponent<GUITexture>();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	void OnInitComplete()
	{
	}

	void Update()
	{
		if(!called)
		{
			if(Time.timeSinceLevelLoad >= 5f || Input.touchCount >= 1 || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton1) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.JoystickButton10))
			{
				// Setting called stops a second fade from starting.
				called = true;
				StartCoroutine(Fade());
			}
		}
	}

	IEnumerator Fade()
	{
		float i = 0;
		while(i < 0.6f)
		{
			// At 0.8 per second, alpha reaches 0.6 after about 0.75 seconds.
			i += Time.deltaTime * 0.8f;
			alpha = i;
			blackScreen.color = new Color(blackScreen.color.r, blackScreen.color.g, blackScreen.color.b, alpha);
			yield return null;
		}
		asyncScene.allowSceneActivation = true;
	}

}
