using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using IronPython.Hosting;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
// handels car controler


public class Car : MonoBehaviour
{

    public WheelCollider frontLeft, frontRight;
    public WheelCollider rearLeft, rearRight;
    public GameObject frontLeftWheel, frontRightWheel;
    public GameObject rearLeftWheel, rearRightWheel;
    public float steerAngle;
    public float motorTorque;
    public Rigidbody car;
    public LineRenderer lineRenderer;
    public float velocity;


    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }


    // This is a loop that is syncronised
    //    with the physics engine
    void FixedUpdate()
    {
        // forward velocity of the car
        velocity = transform.InverseTransformDirection(car.velocity).z;

        // limits the truin angle of
        //  front wheels 
        // -45 to 45
        if (steerAngle > 45)
        {
            steerAngle = 45;
        }
        else if (steerAngle < -45)
        {
            steerAngle = -45;
        }

        // limits motos torque
        // -1 to +1
        if (motorTorque > 1)
        {
            motorTorque = 1;
        }
        else if (motorTorque < -1)
        {
            motorTorque = -1;
        }


        // limits the reverse and fowawd
        //    velocity 
        if (velocity > 50 && motorTorque > 0 || velocity < -10 && motorTorque < 0)
        {
            // Cuts drive when forward speed passes 50 or reverse speed passes 10 while still
            // pushing that way.
            motorTorque = 0;
        }



        // set steering agngle
        frontLeft.steerAngle = steerAngle;

        frontRight.steerAngle = steerAngle;

        // move forwoad or reverse  
        if (motorTorque > 0 && velocity > -1 || motorTorque < 0 && velocity < 1)
        {
            // Input that matches the motion, or speed within 1 of zero, drives the wheels;
            // otherwise it brakes.
            rearLeft.brakeTorque = 0;
            rearRight.brakeTorque = 0;
            // Input in -1 to 1 is scaled to at most 2000 wheel torque.
            rearLeft.motorTorque = motorTorque * 2000;
            rearRight.motorTorque = motorTorque * 2000;
        }
        else
        {
            // make the torque positive for braking
            if (motorTorque < 0)
            {
                // Braking needs a positive torque, so a reverse input while moving forward becomes
                // a brake of the same size.
                motorTorque *= -1;
            }

            // set the motoros torque to 0 
            // and applay brikes  
            rearLeft.motorTorque = 0;
            rearRight.motorTorque = 0;
            // Brakes the same amount on both rear wheels.
            rearLeft.brakeTorque = motorTorque * 2000;
            rearRight.brakeTorque = motorTorque * 2000;
        }

        // applays car hovements visual 
        // applays wheels four
        applyVisuals(frontLeft, frontLeftWheel);
        applyVisuals(frontRight, frontRightWheel);
        applyVisuals(rearLeft, rearLeftWheel);
        applyVisuals(rearRight, rearRightWheel);


    }

    // Applays visuals
    private void applyVisuals(WheelCollider wheelCollider, GameObject gameObject)
    {
        Vector3 position;
        Quaternion quaternion;
         // fonction that calculates the world positwin in quaturem
        wheelCollider.GetWorldPose(out position, out quaternion);

        // change position and rotation fend
        gameObject.transform.position = position;
        // The wheel model copies the collider pose so it turns and steers like the physics wheel.
        gameObject.transform.rotation = quaternion;
    }


    /// <summary>
    /// Returns 72 distances, one per 5 degrees, in meters from 0 to 200.
    /// </summary>
    public float[] getDistances(bool render)
    {
        // diatances array
        float[] distances = new float[72];

        // vector3  array 
        Vector3[] points = new Vector3[144];

        // axcess the car y rotation
        float carRotation = transform.rotation.eulerAngles.y;

        // iterates from 0 to 360 in steps of 5
        for (int angle = 0; angle < 360; angle += 5)
        {


            // calculates car direction 
            Vector3 direction = Quaternion.Euler(0, -angle + carRotation + 90, 0) * Vector3.forward;


            // create a raycasthit object to knoww hows fat the object 
            RaycastHit raycastHit;

            // uses the  raycast to  determine the pointer in the directin ing facing the vehhicalk
            // find weather the pointer hits an object within the range 200 meters from the cras
            Physics.Raycast(transform.position, direction, out raycastHit, 200);


            // if the distance is to the object from raycastHit.distance its set to 200 meters
            // so if the distance is 0 ot suys that ray do not hit anytning and thnk the maxum distance   is selected
            if (raycastHit.distance == 0)
            {
                // A ray that hits nothing leaves distance at 0, so 0 is read as a miss and set to
                // the 200 meter range.
                raycastHit.distance = 200;

            }

            // set the pintter is and pointer  direction 
            direction *= raycastHit.distance;

            // sotre 
            distances[angle / 5] = raycastHit.distance;

            // Each ray fills two slots, the hit point at 2 * (angle / 5) and the car position
            // right after it, so the line goes out and back. Angle 355 gives index 142 and 143,
            // the last pair of 144.
            int index = 2 * (angle / 5);
            // render will applay index 
            if (render)
            {
                // The drawn end point is built from cos and sin of angle minus the car yaw,
                // separately from the ray direction above.
                points[index] = new Vector3(transform.position.x + Mathf.Cos((angle - carRotation) *  Mathf.Deg2Rad) * raycastHit.distance, transform.position.y,  transform.position.z + Mathf.Sin((angle - carRotation) *  Mathf.Deg2Rad) * raycastHit.distance);
            }
            else
            {
                points[index] = transform.position;
            }
            points[index + 1] = transform.position;
        }

        // The renderer takes all 144 points; when render is false every point is the car position,
        // so nothing shows.
        lineRenderer.SetPositions(points);

        return distances;
    }








}
