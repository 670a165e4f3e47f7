/*
 * Moves the attached object from the keyboard each frame. W, A, S and D translate it along its own
 * axes at speed units per second. Up and down arrows pitch it about its local x axis, and left and
 * right arrows turn it about the world's up axis at rotateSpeed degrees per second.
 */
using UnityEngine;

public class TempCameraMove : MonoBehaviour {
    public float speed = 200;
    public float rotateSpeed = 40;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {  
         if(Input.GetKey("w"))    
         {    
             // Scaling by Time.deltaTime keeps the speed independent of frame rate: at 60 fps and
             // speed 200, each frame moves about 3.3 units.
             transform.Translate(Vector3.forward * speed * Time.deltaTime, Space.Self);     
         }    
         if(Input.GetKey("s"))    
         {    
             transform.Translate(Vector3.back * speed * Time.deltaTime, Space.Self);    
         }    
         if(Input.GetKey("a"))    
         {    
             transform.Translate(Vector3.left * speed * Time.deltaTime, Space.Self);    
         }    
         if(Input.GetKey("d"))    
         {    
             transform.Translate(Vector3.right * speed * Time.deltaTime, Space.Self);    
         } 

        if (Input.GetKey(KeyCode.UpArrow))
        {
            transform.Rotate(Vector3.left * rotateSpeed * Time.deltaTime, Space.Self);
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            transform.Rotate(Vector3.right * rotateSpeed * Time.deltaTime, Space.Self);
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            // Turning in world space keeps the yaw about the true vertical after pitching, so left
            // and right turns never add roll.
            transform.Rotate(Vector3.down * rotateSpeed * Time.deltaTime, Space.World);
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            transform.Rotate(Vector3.up * rotateSpeed * Time.deltaTime, Space.World);
        }
    }
}
