	/*
	 * Plays a level intro. For each camera point, the camera jumps to that point's start, fades
	 * in, pans along its direction and fades out. Afterwards the label hides, the camera returns
	 * to its saved position while its size tweens to 10, and the callback runs. StartLevelIntro
	 * must come first, since it stores what the later steps read.
	 */
	using UnityEngine;
using System;
using System.Collections;

public class LevelIntroScript : MonoBehaviour
{
	public UILabel label;
	
	public Camera cam;

	private CameraPoints[] points;
	
	private Action callback;
	
	private Vector3 originalLabelSize;
	
	private Vector3 camStartPos;

	public void StartLevelIntro(CameraPoints[] points, Action callback)
	{
		this.points = points;
		this.callback = callback;
		
		originalLabelSize = label.transform.localScale;
		camStartPos = cam.transform.position;
		
		StartCoroutine(StartAnimation());
	}
	
	IEnumerator StartAnimation()
	{
		label.gameObject.SetActive(true);
		if (points != null)
		{
			iTween.CameraFadeAdd(iTween.CameraTexture(Color.black), -18);
			iTween.CameraFadeTo(1, 0);
			for (int i = 0; i < points.Length; i++)
			{
				cam.transform.position = points[i].startPos;
				cam.orthographicSize = points[i].size;
				// Label scale follows camera size against a size-10 baseline; e.g. size 5 halves
				// it and size 20 doubles it.
				label.transform.localScale = originalLabelSize * points[i].size / 10f;

				iTween.CameraFadeTo(0, 0.2f);
				iTween.MoveTo(cam.gameObject, points[i].startPos + points[i].direction, points[i].time);
				// Waits out the pan plus the 0.2 s fade-in before fading back to black.
				yield return new WaitForSeconds(points[i].time + 0.2f);
				iTween.CameraFadeTo(1, 0.2f);
				
				yield return new WaitForSeconds(0.2f);
			}
			
			iTween.CameraFadeTo(0, 0);
		}
		CameraZoomOut();
	}
	
	void CameraZoomOut()
	{
		label.gameObject.SetActive(false);
		iTween.MoveTo(cam.gameObject, camStartPos, 1);
		iTween.ValueTo(cam.gameObject,
		               iTween.Hash("from", cam.orthographicSize,
		            		       "to", 10f,
		            		       "time", 1f,
		            		       "onupdatetarget", gameObject,
		            		       "onupdate", "OnCameraSizeUpdate",
		            		       "oncompletetarget", gameObject,
		            		       "oncomplete", "ShowRound"));
	}
	
	void OnCameraSizeUpdate(float val)
	{
		cam.orthographicSize = val;
	}
	
	void ShowRound()
	{
		label.transform.localScale = originalLabelSize;
		callback();
	}
	
	void OnDestroy()
	{
		label = null;
		cam = null;
	}
}

//End of Class
