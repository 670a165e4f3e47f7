using UnityEngine;

/* Mirror Camera (Camera)
//
//  PURPOSE: Mirror one of the enabled cameras when need to.
//
//  SEE ALSO: CameraManager.cs
//
//  INDEX:
//              A. FlipCamera()                               [executes]           [mirror camera from disabled camera]
//              B. OnPreRender()                              [initialize]         [prepare before render]
//              C. OnPostRender()                             [initialize]         [render done]
*/

[RequireComponent(typeof(Camera))]
public class MirrorCameraScript : MonoBehaviour {

	bool flipCamera = false;

//_____________________________________________________________________A________________________________________________________________________	
	public void FlipCamera()
	{
		flipCamera = true;
		// Matrices are reset first so the mirror is applied to the default projection and calling
		// again does not flip back.
		camera.ResetWorldToCameraMatrix();
		camera.ResetProjectionMatrix();
		// Scaling X by -1 mirrors the image horizontally, which also reverses triangle winding.
		camera.projectionMatrix = camera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1, 1, 1));
	}

//_____________________________________________________________________B________________________________________________________________________
	void OnPreRender()
	{
		// Reversed backfacing makes the mirrored winding still count as front faces, so geometry
		// is not culled.
		if (flipCamera) {GL.SetRevertBackfacing(true);}
	}

//_____________________________________________________________________C________________________________________________________________________
	void OnPostRender()
	{
		// Restored after this camera renders so other cameras cull normally.
		if (flipCamera) {GL.SetRevertBackfacing(false);}
	}
    
}//	End of Class 
