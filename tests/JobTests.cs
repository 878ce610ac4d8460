/*
 * Each test writes driver scripts into a new temporary folder, builds the example Scene over it
 * and steps Engine.Frame by hand. It then reads cars, road pieces and the screen's Text labels
 * straight out of Engine.objects. Engine.objects and Input are static, so every test begins with
 * start, which clears them. The expected numbers follow from the scene's fixed layout: cars two to
 * a row, road pieces 60 apart, 72 distance rays, and a camera 10 behind and 5 above its car.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
// one test a job of ../shared/JOBS.md, through the example's scene and the stand-in's frame loop;
//    the tests play physics by placing cars and setting their velocity


public class JobTests
{

    /// <summary>
    /// The head of a Python function, ending in the indentation of its body, so a body can be
    /// appended; drive + "return [5, 1]" gives a complete two-line function.
    /// </summary>
    private const string drive = "def drive(distances, velocity):\n    ";
    private Scene scene;


    // starts a race over driver scripts, given as name and code, and runs its first frame
    private void start(params string[] scripts)
    {
        // Both are static and outlive a test, so without this an earlier test's objects would keep
        // running in this test's frames.
        Engine.objects.Clear();
        Input.axes.Clear();
        string folder = Directory.CreateTempSubdirectory().FullName;
        // Scripts come in pairs of name and code; each pair becomes name.py, and an odd count
        // throws at scripts[i + 1].
        for (int i = 0; i < scripts.Length; i += 2)
        {
            File.WriteAllText(Path.Combine(folder, scripts[i] + ".py"), scripts[i + 1]);
        }
        // Set before the scene is built, as Program.cs does with its first argument.
        Application.dataPath = folder;
        scene = new Scene();
        Engine.Frame();
    }

    private static void frames(int count, KeyCode? key = null)
    {
        for (int i = 0; i < count; i++)
        {
            // A key pressed only in the first frame, because every Frame clears keysDown
            // afterwards, counts as one press.
            if (key != null && i == 0)
            {
                Input.keysDown.Add(key.Value);
            }
            Engine.Frame();
        }
    }

    /// <summary>
    /// Matches inactive objects too, and throws if no car has that name.
    /// </summary>
    private static Car car(string name) => Engine.objects.Select(o => o.GetComponent<Car>()).First(c => c != null && c.name == name);

    // the followed car first
    private Car[] cars() => Engine.objects.Select(o => o.GetComponent<Car>()).Where(c => c != null && c.gameObject.activeInHierarchy).OrderBy(c => c.transform != scene.camera.target).ToArray();

    private static string[] roads() => Engine.objects.Where(o => o.tag == "Road" && o.activeInHierarchy).Select(o => o.name).ToArray();

    private Text label(Transform panel, int index) => panel.GetChild(index).gameObject.GetComponent<Text>();


    [Fact]
    public void StartRace()
    {
        start("a", "", "b", "", "c", "");
        // Expects two cars a row at x -5 and 5 and the rows 10 apart; positions are sorted front
        // row first, then left to right.
        Assert.Equal(new[] { new Vector3(-5, 11, 0), new Vector3(5, 11, 0), new Vector3(-5, 11, -10) }, cars().Select(c => c.transform.position).OrderBy(p => -p.z).ThenBy(p => p.x));
        Assert.Equal(new[] { "a", "b", "c" }, cars().Select(c => c.name).OrderBy(n => n));
        Assert.Equal(new Vector3(-5, 11, 0), scene.camera.target.position);
        Assert.Equal(3, scene.ranking.transform.childCount);
        for (int n = 1; n <= 10; n++)
        {
            // Piece n at z 60n - 360, so piece 6 is at z 0 under the front row, piece 1 at -300
            // and piece 10 at 240.
            Assert.Equal(new Vector3(0, 0, 60 * n - 360), Engine.objects.Single(o => o.tag == "Road" && o.name == n.ToString()).transform.position);
        }
    }

    [Fact]
    public void DriveByScript()
    {
        // With 72 distances, "floats" answers [72 / 8.0, 5 / 10] = [9, 0.5] and "ints" [72 - 62,
        // 1] = [10, 1].
        start("floats", drive + "return [len(distances) / 8.0, velocity / 10]", "ints", drive + "return [len(distances) - 62, 1]");
        car("floats").car.velocity = new Vector3(0, 0, 5);
        frames(2);
        Assert.Equal(new[] { 9, 0.5f }, new[] { car("floats").steerAngle, car("floats").motorTorque });
        Assert.Equal(new[] { 10, 1f }, new[] { car("ints").steerAngle, car("ints").motorTorque });
    }

    [Fact]
    public void ScriptFaults()
    {
        // "none" defines no drive, and "raises" answers [5, 1] at rest but divides by zero once it
        // moves.
        start("none", "x = 1", "raises", drive + "return [5, 1] if velocity == 0 else 1 / 0", "good", drive + "return [5, 1]");
        Assert.Equal(5, car("raises").steerAngle);
        car("raises").car.velocity = new Vector3(0, 0, 3);
        scene.manager.switchCamera(car("raises").transform);
        frames(2);
        Assert.Contains("DivideByZeroException", scene.console.text);
        // Expects zeros for the script without drive and for the one that raised, while "good"
        // keeps [5, 1].
        Assert.Equal(new[] { 0, 0, 0, 0, 5, 1f }, new[] { "none", "raises", "good" }.SelectMany(n => new[] { car(n).steerAngle, car(n).motorTorque }));
    }

    [Fact]
    public void ScriptOutput()
    {
        // The module-level list grows on each call, so "step 2" shows that the module is loaded
        // once and drive ran in two frames, start's and this one; the console holds only the
        // latest line.
        start("talker", "steps = []\n" + drive + "steps.append(1)\n    print('step %d' % len(steps))\n    return [0, 0]");
        frames(1);
        Assert.Equal("step 2\n", scene.console.text);
    }

    // forward answers [60, 2] and reverse [-60, -2], clamped to 45 and 1
    [Theory]
    [InlineData(0, 2000, 0, -2000, 0)]
    [InlineData(-5, 0, 2000, -2000, 0)]
    [InlineData(5, 2000, 0, 0, 2000)]
    [InlineData(60, 0, 0, 0, 2000)]
    [InlineData(-20, 0, 2000, 0, 0)]
    public void CarControl(float velocity, float forwardMotor, float forwardBrake, float reverseMotor, float reverseBrake)
    {
        start("forward", drive + "return [60, 2]", "reverse", drive + "return [-60, -2]");
        car("forward").car.velocity = car("reverse").car.velocity = new Vector3(0, 0, velocity);
        frames(1);
        Car forward = car("forward"), reverse = car("reverse");
        float[] wheels(Car c) => new[] { c.frontLeft.steerAngle, c.frontRight.steerAngle, c.rearLeft.motorTorque, c.rearRight.motorTorque, c.rearLeft.brakeTorque, c.rearRight.brakeTorque };
        // Expected: both front wheels steer to the clamped 45; the rear wheels get 2000 motor
        // torque going the way of travel or from rest, 2000 brake torque against it, and neither
        // at 60 forward or 20 backward.
        Assert.Equal(new[] { 45, 45, forwardMotor, forwardMotor, forwardBrake, forwardBrake }, wheels(forward));
        Assert.Equal(new[] { -45, -45, reverseMotor, reverseMotor, reverseBrake, reverseBrake }, wheels(reverse));
        // The wheel models must follow their colliders' poses, the front one turned to the 45
        // steering angle and the rear one left straight.
        Assert.Equal(forward.frontRight.transform.position, forward.frontRightWheel.transform.position);
        Assert.Equal(45, forward.frontRightWheel.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(0, forward.rearRightWheel.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void DistanceSensing()
    {
        start("a", "", "b", "");
        Car left = cars()[0], right = cars()[1];
        left.transform.rotation = Quaternion.Euler(0, 90, 0);
        float[] distances = left.getDistances(true);
        // ahead is now the other car, whose box is 1 wide either side; its right meets nothing
        Assert.Equal(9, distances[18], 3);
        Assert.Equal(200, distances[0]);
        // 144 line positions for 72 rays: position 36 is ray 18's hit on the other car's face at x
        // 4, and 37 is back at the car.
        Assert.Equal(144, left.lineRenderer.positionCount);
        Assert.Equal(4, left.lineRenderer.GetPosition(36).x, 3);
        Assert.Equal(left.transform.position, left.lineRenderer.GetPosition(37));
        left.getDistances(false);
        // Without drawing, every line position collapses onto the car.
        Assert.All(Enumerable.Range(0, 144), i => Assert.Equal(left.transform.position, left.lineRenderer.GetPosition(i)));
        // obstacle 2 of the piece under the cars stands 18.5 ahead of the car at x 5
        Engine.objects.Single(o => o.name == "6").transform.Find("Obstacle 2").gameObject.SetActive(true);
        Assert.Equal(18.5, right.getDistances(true)[18], 3);
    }

    [Fact]
    public void EndlessRoad()
    {
        start("a", "", "b", "");
        frames(10);
        int[] numbers = roads().Select(int.Parse).OrderBy(n => n).ToArray();
        // Numbers 1 to n with no gap: after 10 frames pieces have only been added, and none has
        // gone yet.
        Assert.Equal(Enumerable.Range(1, numbers.Length), numbers);
        Assert.InRange(numbers.Length, 16, 25);
        Assert.All(Engine.objects.Where(o => o.tag == "Road" && o.activeInHierarchy), road => Assert.InRange(Enumerable.Range(0, road.transform.childCount).Count(i => road.transform.GetChild(i).gameObject.activeInHierarchy), 0, 1));
        // the first piece stays while the last car on the road is within 5 of it
        cars()[0].transform.position = new Vector3(0, 11, 60);
        frames(1);
        Assert.Contains("1", roads());
        cars()[1].transform.position = new Vector3(5, 11, 60);
        frames(1);
        // Once both cars are at z 60, piece 1 leaves but piece 2, also behind them, stays in that
        // frame.
        Assert.DoesNotContain("1", roads());
        Assert.Contains("2", roads());
        // no piece goes while no car is over a road, as when they fall at the start
        int count = roads().Length;
        cars()[0].transform.position = cars()[1].transform.position = new Vector3(0, 100, 60);
        frames(1);
        Assert.Equal(count, roads().Length);
    }

    [Fact]
    public void Ranking()
    {
        start("a", "", "b", "");
        Car followed = cars()[0], other = cars()[1];
        other.transform.position = new Vector3(5, 11, 60);
        frames(1);
        followed.transform.position = new Vector3(-5, 11, 60);
        frames(1);
        // the car that came to piece 7 first stays ahead
        Assert.Equal($"1    {other.name} (1)", label(scene.ranking.transform, 0).text);
        // Both labels read (1), yet the car that reached piece 7 a frame earlier stays first.
        Assert.Equal($"2    {followed.name} (1)", label(scene.ranking.transform, 1).text);
        Assert.Equal(Color.black, label(scene.ranking.transform, 0).color);
        // The followed car's label is white and the other one's black.
        Assert.Equal(Color.white, label(scene.ranking.transform, 1).color);
    }

    [Fact]
    public void ManualControl()
    {
        start("a", drive + "return [10, 1]", "b", drive + "return [10, 1]");
        Input.axes["Horizontal"] = -0.5f;
        Input.axes["Vertical"] = -1;
        frames(2, KeyCode.Space);
        // With self-driving off, only the followed car takes the axes: -0.5 steering gives -22.5,
        // half of 45, and -1 throttle gives -1; the other car keeps its script's [10, 1].
        Assert.Equal(new[] { -22.5f, -1, 10, 1 }, cars().SelectMany(c => new[] { c.steerAngle, c.motorTorque }));
        Assert.StartsWith("Self-Driving: Off", scene.stats.text);
        frames(2, KeyCode.Space);
        // A second Space hands both cars back to their scripts.
        Assert.Equal(new[] { 10f, 1, 10, 1 }, cars().SelectMany(c => new[] { c.steerAngle, c.motorTorque }));
    }

    [Fact]
    public void Telemetry()
    {
        start("a", drive + "return [10.456, 0.5]");
        car("a").car.velocity = new Vector3(0, 0, 3.333f);
        frames(2);
        // Expects two decimals: 10.456 shows as 10.46 and 3.333 as 3.33, while 0.5 gets no
        // trailing zero.
        Assert.Equal("Self-Driving: On\nSteering Angle: 10.46\nVelocity: 3.33\nAcceleration: 0.5", scene.stats.text);
    }

    [Fact]
    public void DebugView()
    {
        start("a", "", "b", "");
        frames(1, KeyCode.Tab);
        Assert.True(scene.consolePanel.activeInHierarchy && scene.rays.activeInHierarchy && scene.grid.activeInHierarchy);
        Assert.Equal(72, scene.rays.transform.childCount);
        // the other car 9 to the right, nothing ahead
        Assert.Equal("9", label(scene.rays.transform, 0).text);
        Assert.Equal(new Vector3(94, 0, 0), scene.rays.transform.GetChild(0).localPosition);
        Assert.Equal("200", label(scene.rays.transform, 18).text);
        Assert.Equal(183.137, scene.rays.transform.GetChild(18).localPosition.y, 3);
        frames(1, KeyCode.Tab);
        // A second Tab hides all three debug objects again.
        Assert.False(scene.consolePanel.activeInHierarchy || scene.rays.activeInHierarchy || scene.grid.activeInHierarchy);
    }

    [Fact]
    public void SwitchCar()
    {
        start("a", "", "b", "");
        frames(1, KeyCode.Space);
        Transform second = scene.ranking.transform.GetChild(1);
        scene.manager.switchCamera(second);
        Assert.Equal(second.name, scene.camera.target.name);
        Assert.Same(cars()[0], car(second.name));
        frames(1);
        // Switching cars turns self-driving back on, although Space had turned it off.
        Assert.StartsWith("Self-Driving: On", scene.stats.text);
    }

    [Fact]
    public void CameraFollow()
    {
        start("a", "", "b", "");
        Transform target = scene.camera.target, camera = scene.camera.transform;
        target.rotation = Quaternion.Euler(0, 90, 0);
        frames(150);
        // Facing +x, the car at (-5, 11, 0) wants the camera at (-5, 11, 0) + (-10, 5, 0) = (-15,
        // 16, 0); each frame closes 3 × 0.02 = 6% of the gap, and 0.94^150 ≈ 0.0001 leaves well
        // under 0.05 of the initial 22.
        Assert.Equal(new[] { -15.0, 16, 0 }, new[] { camera.position.x, camera.position.y, camera.position.z }.Select(f => System.Math.Round(f, 1)));
        Assert.Equal(90, camera.rotation.eulerAngles.y, 3);
        Transform other = cars()[1].transform;
        float before = (other.position - camera.position).magnitude;
        scene.manager.switchCamera(other);
        frames(1);
        // One frame after the switch, the camera has moved 6% of the way toward its point behind
        // the new car.
        Assert.True((other.position - camera.position).magnitude < before);
    }
}
