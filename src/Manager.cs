/*
 * Runs a driving race in which each Python script found in the application's data location steers
 * one car along an endlessly generated road. Start loads every script into its own scope, lays ten
 * straight segments, spawns one car per script in a two-column grid, and builds the rank labels
 * and radar points. Each physics step raycasts under each car to find its numbered segment, calls
 * the script's drive function with that car's sensor distances and velocity, then extends or trims
 * the track and re-sorts the ranking. The scripts array is the shared state. Road segments are
 * named by their sequence number, and the raycast parses that name back.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using IronPython.Hosting;
using UnityEngine;
using UnityEngine.UI;

using Microsoft.Scripting.Hosting;

public class Manager : MonoBehaviour
{
    /// <summary>
    /// One row per script. Column 0 holds the name, 1 the scope, 2 the car instance, and 3 the
    /// progress: a segment number plus small fractional bumps. Because the array is dynamic,
    /// comparisons and arithmetic on these cells are resolved at runtime.
    /// </summary>
    private dynamic[,] scripts;

    public GameObject straightRoad, curvedRoad;
    public GameObject car;

    private List<GameObject> roads = new List<GameObject>();
    /// <summary>
    /// Heading that generateRoad continues from: "forward", "left" or "right".
    /// </summary>
    private string direction = "forward";
    /// <summary>
    /// Name for the next segment. It grows by one per segment, so names increase along the track.
    /// </summary>
    private int roadNumber = 1;

    public GameObject rank;
    private GameObject[] ranks;

    public SmoothFollow smoothFollow;

    private bool manual;

    public Text console;
    private MemoryStream streamOut = new MemoryStream();
    private bool debugging;

    public Text stats;

    public GameObject point, grid;

    private void Start()
    {
        var engine = Python.CreateEngine();
        string directory = Application.dataPath;

        // Desktop application
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            // On built players the search climbs out of the data folder. In the editor the data
            // folder itself is searched.
            directory += "/../../";
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            directory += "/../";
        }

        var scriptPaths = new DirectoryInfo(directory).GetFiles("*.py");
        scripts = new object[scriptPaths.Length, 4];

        for (int i = 0; i < scriptPaths.Length; i++)
        {
            // scripts[x, 0] = file name of the script
            scripts[i, 0] = scriptPaths[i].Name.Substring(0, scriptPaths[i].Name.Length - 3);

            // scripts[x, 1] = script object
            scripts[i, 1] = engine.CreateScope();

            // Executing the file defines its top-level functions inside the scope, which makes
            // drive callable on scripts[i, 1].
            engine.ExecuteFile(scriptPaths[i].ToString(), scripts[i, 1]);
        }

        // All scripts print into this one stream. FixedUpdate empties it before each car's call,
        // so the console shows only the followed car's output.
        engine.Runtime.IO.SetOutput(streamOut, Encoding.Default);



        // Generate roads
        for (int i = -5; i < 5; i++)
        {
            // i = -5 gives z = -300 named "1", and i = 0 gives z = 0 named "6". Cars therefore
            // start on segment 6.
            roads.Add(Instantiate(straightRoad, new Vector3(0, 0, 60 * i), Quaternion.Euler(new Vector3(-90, 0, 0))));
            roads[roads.Count - 1].name = roadNumber.ToString();
            roadNumber += 1;
        }

        // X alternates between -5 and 5, and z steps back 10 after each pair: (-5,0), (5,0),
        // (-5,-10), (5,-10) and so on.
        int[] start = { -5, 0 };

        for (int i = 0; i < scriptPaths.Length; i++)
        {
            // scripts[x, 2] = respective game car
            scripts[i, 2] = Instantiate(car, new Vector3(start[0], 11, start[1]), Quaternion.Euler(new Vector3(0, 0, 0)));
            // The car is named after its script so that switchCamera and the telemetry check can
            // find it by name.
            scripts[i, 2].name = scripts[i, 0];

            if (start[0] == 5)
            {
                start[0] = -5;
                start[1] -= 10;
            }
            else
            {
                start[0] = 5;
            }

            // -10 matches no segment name, so the first road hit always takes the reset branch
            // below.
            scripts[i, 3] = -10; // current road
        }



        // Rankings
        ranks = new GameObject[scriptPaths.Length];
        // The existing rank label is reused for first place, when there is a car.
        if (scriptPaths.Length > 0)
        {
            ranks[0] = rank;
        }
        for (int i = 1; i < scriptPaths.Length; i++)
        {
            ranks[i] = Instantiate(rank);
            ranks[i].transform.parent = rank.transform.parent;
            // Each extra label sits 30 units below the one before it.
            ranks[i].transform.localPosition = rank.transform.localPosition + new Vector3(0, -30 * i, 0);
            ranks[i].transform.localScale = rank.transform.localScale;
        }


        // Camera
        if (scriptPaths.Length > 0)
        {
            smoothFollow.target = scripts[0, 2].transform;
        }


        // Debugging rays
        for (int i = 5; i < 360; i += 5)
        {
            // The loop makes 71 copies, one per 5 degrees after the original. FixedUpdate
            // positions child j of the parent using distances[j].
            GameObject r = Instantiate(point);
            r.transform.parent = point.transform.parent;
            r.transform.localPosition = point.transform.localPosition;
            r.transform.localScale = point.transform.localScale;
        }
    }

    private void Update()
    {
        // Swap manual and automatic control
        if (Input.GetKeyDown(KeyCode.Space))
        {
            manual = !manual;
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            debugging = !debugging;
            // Shows or hides the console panel, the radar points and the grid together.
            console.gameObject.transform.parent.gameObject.SetActive(debugging);
            point.transform.parent.gameObject.SetActive(debugging);
            grid.SetActive(debugging);
        }
    }

    private void FixedUpdate()
    {
        // Both bounds start at their extremes, so if no car is over a road this step no segment is
        // generated and, with lowestRoad still at its extreme, none is despawned.
        int lowestRoad = int.MaxValue, highestRoad = int.MinValue;

        // Car
        for (int i = 0; i < scripts.GetLength(0); i++)
        {
            RaycastHit hit;

            // Road
            if (Physics.Raycast(scripts[i, 2].transform.position, new Vector3(0, -1, 0), out hit, 10) && hit.collider.tag == "Road")
            {
                int number = int.Parse(hit.collider.name);

                // Reset distance metric
                if (number != (int)scripts[i, 3])
                {
                    for (int j = 0; j < scripts.GetLength(0); j++)
                    {
                        if ((int)scripts[j, 3] == number)
                        {
                            scripts[j, 3] += 0.01f;
                        }
                    }

                    scripts[i, 3] = number;
                }

                // Lowest and highest segment held by any car on a road this step
                if (scripts[i, 3] < lowestRoad)
                {
                    // The int cast truncates, so 7.02 counts as segment 7.
                    lowestRoad = (int)scripts[i, 3];
                }
                if (scripts[i, 3] > highestRoad)
                {
                    highestRoad = (int)scripts[i, 3];
                }
            }

            // Communication with car
            Car carScript = scripts[i, 2].GetComponent<Car>();

            // Generate values for decision making
            float[] distances = carScript.getDistances(true);
            float velocity = carScript.velocity;

            // Telemetry
            string error = ""; // last error call

            // Reset print stream
            streamOut.SetLength(0);

            // Call decision making
            try
            {
                // drive must return an indexable pair of steer and torque. Any exception, such as
                // a missing drive or a bad result, zeroes that car's controls and keeps the
                // message for the console.
                dynamic result = scripts[i, 1].drive(distances, velocity);

                carScript.steerAngle = (float)result[0];
                carScript.motorTorque = (float)result[1];
            }
            catch (System.Exception exception)
            {
                carScript.steerAngle = 0;
                carScript.motorTorque = 0;

                error = exception.ToString();
            }

            // Telemetry
            if (scripts[i, 0] == smoothFollow.target.gameObject.name)
            {
                // Control
                if (manual)
                {
                    // Steering spans -45 to 45 and torque follows the vertical axis directly.
                    carScript.steerAngle = 45 * Input.GetAxis("Horizontal");
                    carScript.motorTorque = Input.GetAxis("Vertical");
                }

                // Debugging
                console.text = Encoding.Default.GetString(streamOut.ToArray()) + error;
                stats.text = string.Format("Self-Driving: {0}\nSteering Angle: {1}\nVelocity: {2}\nAcceleration: {3}",
                    manual ? "Off" : "On", System.Math.Round(carScript.steerAngle, 2), System.Math.Round(velocity, 2), System.Math.Round(carScript.motorTorque, 2));

                // Raycasts
                for (int j = 0; j < distances.Length; j++)
                {
                    GameObject r = point.transform.parent.GetChild(j).gameObject;
                    r.GetComponent<Text>().text = string.Format("{0}", (int)distances[j]);
                    // Radius grows with the square root of distance. 0 gives 70, and 225 gives 15
                    // * 120 / 15 + 70 = 190. The angle is j * 5 degrees.
                    float magnitude = Mathf.Sqrt(distances[j]) * 120 / 15 + 70;
                    r.GetComponent<RectTransform>().localPosition = new Vector3(Mathf.Cos(j * 5 * Mathf.Deg2Rad) * magnitude, Mathf.Sin(j * 5 * Mathf.Deg2Rad) * magnitude, 0);
                }
            }
        }

        // Add new and despawn old road segments
        if (highestRoad + 10 > int.Parse(roads[roads.Count - 1].name))
        {
            generateRoad();
        }

        // At most one segment is removed per step, once the slowest car on a road is more than
        // five segments past the oldest one.
        if (lowestRoad != int.MaxValue && lowestRoad - 5 > int.Parse(roads[0].name))
        {
            Destroy(roads[0]);
            roads.RemoveAt(0);
        }

        // Ranking
        List<int> ranked = new List<int>();

        // Selection sort: each pass picks the highest progress among unranked cars. Ties keep the
        // lower index.
        while (ranked.Count < scripts.GetLength(0))
        {
            int leader = -1;
            for (int i = 0; i < scripts.GetLength(0); i++)
            {
                if (ranked.IndexOf(i) == -1 && (leader == -1 || scripts[i, 3] > scripts[leader, 3]))
                {
                    leader = i;
                }
            }

            // The distance counts whole segments past the starting segment 6 and is clamped at 0.
            // Progress 9.01 shows 3.
            int distance = (int)(scripts[leader, 3] - 6);
            if (distance < 0)
            {
                distance = 0;
            }

            ranks[ranked.Count].GetComponent<Text>().text = string.Format("{0}    {1} ({2})", ranked.Count + 1, scripts[leader, 0], distance);
            ranks[ranked.Count].name = scripts[leader, 0];
            // The followed car's label is drawn white and the others black.
            ranks[ranked.Count].GetComponent<Text>().color = (scripts[leader, 0] == smoothFollow.target.gameObject.name) ? Color.white : Color.black;

            ranked.Add(leader);
        }
    }

    // Generate new track
    private void generateRoad()
    {
        // Each new piece is placed relative to the last segment in the list.
        Vector3 pos = roads[roads.Count - 1].transform.position;

        // Corner
        if (Random.Range(1, 4) == 3)
        {
            // A sideways heading always turns back to forward, and forward turns left or right
            // with equal chance. Each branch shifts pos to place the curve, then shifts it again
            // so the following straights line up.
            if (direction == "right")
            {
                direction = "forward";
                pos.z += 12.7f;
                pos.x += 64.5f;
                roads.Add(Instantiate(curvedRoad, pos, Quaternion.Euler(new Vector3(-90, 180, 0))));
                pos.x += 12.8f;
                pos.z += 4.5f;
            }
            else if (direction == "left")
            {
                direction = "forward";
                pos.z += 12.7f;
                pos.x += -64.5f;
                roads.Add(Instantiate(curvedRoad, pos, Quaternion.Euler(new Vector3(-90, 270, 0))));
                pos.x += -12.8f;
                pos.z += 4.5f;
            }
            else
            {
                if (Random.Range(1, 3) == 2)
                {
                    direction = "left";
                    pos.x += -12.7f;
                    pos.z += 64.5f;
                    roads.Add(Instantiate(curvedRoad, pos, Quaternion.Euler(new Vector3(-90, 90, 0))));
                    pos.z += 12.8f;
                    pos.x += -4.5f;
                }
                else
                {
                    direction = "right";
                    pos.x += 12.7f;
                    pos.z += 64.5f;
                    roads.Add(Instantiate(curvedRoad, pos, Quaternion.Euler(new Vector3(-90, 0, 0))));
                    pos.z += 12.8f;
                    pos.x += 4.5f;
                }
            }

            roads[roads.Count - 1].name = roadNumber.ToString();
            roadNumber += 1;
        }

        // Straight
        for (int i = 0, straights = Random.Range(1, 10); i < straights; i++)
        {
            if (direction == "forward")
            {
                pos.z += 60;

                roads.Add(Instantiate(straightRoad, pos, Quaternion.Euler(new Vector3(-90, 0, 0))));
            }
            else
            {
                if (direction == "right")
                {
                    pos.x += 60;
                }
                else
                {
                    pos.x += -60;
                }

                // Sideways straights are rotated 90 degrees about the vertical.
                roads.Add(Instantiate(straightRoad, pos, Quaternion.Euler(new Vector3(-90, 90, 0))));
            }

            roads[roads.Count - 1].name = roadNumber.ToString();
            roadNumber += 1;

            // Obstacles
            if (Random.Range(1, 3) == 2)
            {
                // Half of the straights activate one child named "Obstacle 1" through "Obstacle
                // 13". Find needs that child to exist on the prefab.
                roads[roads.Count - 1].transform.Find(string.Format("Obstacle {0}", Random.Range(1, 14))).gameObject.SetActive(true);
            }
        }
    }

    // Swap between cars
    public void switchCamera(Transform transform)
    {
        // Switching cars restores self-driving. If no car matches the name, the camera target is
        // left unchanged.
        manual = false;

        for (int i = 0; i < scripts.GetLength(0); i++)
        {
            if (scripts[i, 0] == transform.gameObject.name)
            {
                smoothFollow.target = scripts[i, 2].transform;
                return;
            }
        }
    }
}
