using System;
using UnityEngine;
using UnityEngine.UI;
// plays Unity's part: takes the folder of driver scripts, builds the scene, then runs one frame
//    for each line of input and shows the screen as text after it


Application.dataPath = args[0];
Scene scene = new Scene();
string line;
while ((line = Console.ReadLine()) != null)
{
    // keys pressed in this frame, axes, and clicks on rank labels
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    for (int i = 0; i < words.Length; i++)
    {
        string[] axis = words[i].Split('=');
        if (axis.Length == 2)
        {
            Input.axes[axis[0]] = float.Parse(axis[1]);
        }
        else if (words[i] == "click")
        {
            scene.manager.switchCamera(scene.ranking.transform.GetChild(int.Parse(words[++i]) - 1));
        }
        else
        {
            Input.keysDown.Add(Enum.Parse<KeyCode>(words[i]));
        }
    }

    Engine.Frame();

    // the screen; the followed car's label is white
    for (int i = 0; i < scene.ranking.transform.childCount; i++)
    {
        Text rank = scene.ranking.transform.GetChild(i).gameObject.GetComponent<Text>();
        Console.WriteLine(rank.text + (rank.color.Equals(Color.white) ? "   <- followed" : ""));
    }
    Console.WriteLine(scene.stats.text);
    if (scene.consolePanel.activeInHierarchy)
    {
        Console.WriteLine("Console:\n" + scene.console.text);
        string[] distances = new string[scene.rays.transform.childCount];
        for (int i = 0; i < distances.Length; i++)
        {
            distances[i] = scene.rays.transform.GetChild(i).gameObject.GetComponent<Text>().text;
        }
        Console.WriteLine("Rays: " + string.Join(" ", distances));
    }
    Console.WriteLine();
}
