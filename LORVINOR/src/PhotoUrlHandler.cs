/*
 * Downloads an image from photoURL with a WWW request in a coroutine run on this singleton. Once
 * the request finishes it passes the resulting texture to Callback, and a null Callback is
 * skipped.
 */
using UnityEngine;
using System.Collections;
using System;
using LORVINOR.Base;

public class PhotoURLHandler : Singleton<PhotoURLHandler> {

	private void Awake()
	{
	}

	private IEnumerator GetPhotoTextureCoroutine(string photoURL, Action<Texture2D> Callback)
	{
		WWW Request = new WWW(photoURL);
		Texture2D photoTexture = new Texture2D(100, 100);
		yield return Request;

		photoTexture = Request.texture;

		if (Callback != null)
		{
			Callback(photoTexture);
		}
	}

	public void GetPhotoTexture(string photoURL, Action<Texture2D> Callback)
	{
		StartCoroutine(GetPhotoTextureCoroutine(photoURL, Callback));
	}
}
