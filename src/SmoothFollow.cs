using UnityEngine;
// camera that follows a car


public class SmoothFollow : MonoBehaviour
{

    public Transform target;
    // how far behind and how high above the car the camera stands
    public float distance = 10;
    public float height = 5;
    // the part of the way the camera eases in a second
    public float damping = 3;


    // This is called once per frame after every Update
    void LateUpdate()
    {
        // no car to follow
        if (target == null)
        {
            return;
        }

        // the way the car faces, level
        Quaternion heading = Quaternion.Euler(0, target.rotation.eulerAngles.y, 0);

        // the point behind and above the car
        Vector3 wanted = target.position + heading * new Vector3(0, height, -distance);

        // eases a part of the way each frame
        transform.position += (wanted - transform.position) * (damping * Time.deltaTime);

        // faces the way the car faces
        transform.rotation = heading;
    }
}
