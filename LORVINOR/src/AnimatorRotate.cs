/*
 * Spins its object without stopping around one axis, in local or world space. Start turns the
 * inspector choices into an axis vector and a Space once, and Update rotates by rotateSpeed
 * degrees per second.
 */
using UnityEngine;

//Rotate an object in an axis
public class AnimatorRotate : MonoBehaviour {

	/// <summary>
	/// Degrees per second: at 800 and a 0.02 s frame the object turns 16 degrees.
	/// </summary>
	public float rotateSpeed = 800.0f;
	public SpaceOptions rotateSpaceChoice = SpaceOptions.Local;

	public AxisEnum axis;

	private Vector3 rotateAxis;
	private Space rotateSpace;
	
	public enum AxisEnum { X,Y,Z }

	public enum SpaceOptions
	{
		Global,
		Local
	}


	// Use this for initialization
	void Start () {
		// Read only here, so changing axis or space after Start has no effect.
		if(axis == AxisEnum.X)
		{
			rotateAxis = new Vector3(1, 0, 0);
		}
		else if(axis == AxisEnum.Y)
		{
			rotateAxis = new Vector3(0, 1, 0);
		}
		else if(axis == AxisEnum.Z)
		{
			rotateAxis = new Vector3(0, 0, 1);
		}

		if(rotateSpaceChoice == SpaceOptions.Global)
		{
			rotateSpace = Space.World;
		}
		else if(rotateSpaceChoice == SpaceOptions.Local)
		{
			rotateSpace = Space.Self;
		}
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(rotateAxis * rotateSpeed * Time.deltaTime, rotateSpace);	
	}
}
