using UnityEngine;
using UnityEngine.UI;
// does Unity's part: builds the scene that Manager's fields name, with blank boxes for the art


public class Scene
{

    public Manager manager;
    public SmoothFollow camera;
    public GameObject ranking, consolePanel, rays, grid;
    public Text console, stats;


    public Scene()
    {
        // prefabs are kept inactive so they are neither hit nor updated;
        //    a road lies along its own y with z up, as the pieces are turned -90 about x
        GameObject straightRoad = box("Straight Road", null, new Vector3(0, 0, 1), new Vector3(20, 60, 2));
        straightRoad.tag = "Road";
        for (int i = 1; i <= 13; i++)
        {
            box("Obstacle " + i, straightRoad, new Vector3(i % 3 * 6 - 6, i * 4 - 28, 10), new Vector3(3, 3, 20)).SetActive(false);
        }
        GameObject curvedRoad = box("Curved Road", null, new Vector3(6, 6, 1), new Vector3(57, 57, 2));
        curvedRoad.tag = "Road";

        GameObject car = box("Car", null, new Vector3(0, 0, 0), new Vector3(2, 1.5f, 4));
        Car carScript = car.AddComponent<Car>();
        carScript.car = car.AddComponent<Rigidbody>();
        carScript.lineRenderer = car.AddComponent<LineRenderer>();
        carScript.frontLeft = wheel(car, new Vector3(-1, -0.5f, 1.5f), out carScript.frontLeftWheel);
        carScript.frontRight = wheel(car, new Vector3(1, -0.5f, 1.5f), out carScript.frontRightWheel);
        carScript.rearLeft = wheel(car, new Vector3(-1, -0.5f, -1.5f), out carScript.rearLeftWheel);
        carScript.rearRight = wheel(car, new Vector3(1, -0.5f, -1.5f), out carScript.rearRightWheel);

        // the screen; debugging starts off
        ranking = new GameObject("Ranking");
        consolePanel = new GameObject("Console Panel");
        rays = new GameObject("Rays");
        grid = new GameObject("Grid");
        GameObject rank = label("Rank", ranking).gameObject;
        console = label("Console", consolePanel);
        stats = label("Stats", null);
        GameObject point = label("Point", rays).gameObject;
        consolePanel.SetActive(false);
        rays.SetActive(false);
        grid.SetActive(false);

        camera = new GameObject("Camera").AddComponent<SmoothFollow>();
        manager = new GameObject("Manager").AddComponent<Manager>();
        manager.straightRoad = straightRoad;
        manager.curvedRoad = curvedRoad;
        manager.car = car;
        manager.rank = rank;
        manager.smoothFollow = camera;
        manager.console = console;
        manager.stats = stats;
        manager.point = point;
        manager.grid = grid;
    }

    // an inactive object with a box, center and size in its own axes
    private static GameObject box(string name, GameObject parent, Vector3 center, Vector3 size)
    {
        GameObject gameObject = new GameObject(name);
        BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.center = center;
        boxCollider.size = size;
        gameObject.transform.parent = parent?.transform;
        gameObject.SetActive(false);
        return gameObject;
    }

    // a wheel collider and a wheel model at the same place on the car
    private static WheelCollider wheel(GameObject car, Vector3 position, out GameObject model)
    {
        model = new GameObject("Wheel Model");
        GameObject wheelCollider = new GameObject("Wheel Collider");
        model.transform.parent = wheelCollider.transform.parent = car.transform;
        model.transform.localPosition = wheelCollider.transform.localPosition = position;
        return wheelCollider.AddComponent<WheelCollider>();
    }

    private static Text label(string name, GameObject panel)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<RectTransform>();
        gameObject.transform.parent = panel?.transform;
        return gameObject.AddComponent<Text>();
    }
}
