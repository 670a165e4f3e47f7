/*
 * Serializable data pairing a combo requirement with an object and a bonus that defaults to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class BounceCombo
{
	public int comboReq;
	public GameObject obj;
	public float bonus = 1f;
}
