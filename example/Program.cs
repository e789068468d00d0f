// The start: builds an agent's scene as the editor would and steps it, standard input playing the keyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Unity.MLAgents;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Start point of the body in the prior and real scenes; the gate and both walls are placed
    /// relative to it.
    /// </summary>
    private static readonly Vector3 entrance = new Vector3(4.275f, -0.313f, -2.442f);

    public static void Main(string[] args)
    {
        // Invariant culture makes float.TryParse take '.' as the decimal point and makes printed
        // numbers use it, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // BuildScene puts the body first. With no argument the controller scene is built, and any
        // kind other than controller or prior gets the real agent.
        GameObject body = BuildScene(args.Length > 0 ? args[0] : "controller")[0];
        Agent agent = body.GetComponent<Agent>();
        SonarSim sonar = body.GetComponent<SonarSim>();
        // Start reaches every component of the body that has one, once, before the first step, as
        // the engine would.
        body.SendMessage("Start");

        int step = 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Checked before the two-word test so a lone reset is not rejected. It skips the step,
            // so no Update is sent for it.
            if (line.Trim() == "reset")
            {
                sonar.ResetSonar();
                continue;
            }
            if (words.Length != 2 || !float.TryParse(words[0], out float horizontal) || !float.TryParse(words[1], out float vertical))
            {
                Console.WriteLine("type 'H V' (turn and forward, -1..1) or 'reset'");
                continue;
            }
            // Taken before the step because, if the step ends an episode, EndEpisode has already
            // zeroed the running reward. The end then shows only as a higher count, with its
            // reward in LastEpisodeReward.
            int episodes = agent.CompletedEpisodes;
            float[] observations = Step(agent, horizontal, vertical);
            // Each accepted line is one decision followed by one Update of every component.
            body.SendMessage("Update");
            Console.WriteLine($"step {++step}: position {body.transform.position} observations [{Join(observations)}] reward {agent.GetCumulativeReward():F2}");
            if (agent.CompletedEpisodes > episodes)
                Console.WriteLine($"episode {agent.CompletedEpisodes} ended: reward {agent.LastEpisodeReward:F2}");
        }
        // Reached once standard input ends and ReadLine gives null.
        Console.WriteLine($"sonar readings: [{Join(sonar.GetSonarReadings())}]");
        body.SendMessage("OnDrawGizmos");
    }

    // Sets the keyboard's axes, then runs one decision step.
    public static float[] Step(Agent agent, float horizontal, float vertical)
    {
        // Input.axes is static and keeps its values, so both axes are set on every step.
        Input.axes["Horizontal"] = horizontal;
        Input.axes["Vertical"] = vertical;
        return agent.Step();
    }

    // The agent's body first, then the boxes round it.
    public static List<GameObject> BuildScene(string kind)
    {
        // The body needs its own Collider because MovePosition uses it to find the boxes it
        // overlaps. Its default size is 1 on each axis.
        GameObject body = new GameObject();
        body.AddComponent<Collider>();
        body.AddComponent<Rigidbody>();
        List<GameObject> scene = new List<GameObject> { body };
        if (kind == "controller")
        {
            scene.Add(Box("Target", Vector3.zero, new Vector3(1f, 1f, 1f)));
            // The target field is private, so it is filled by reflection, the way the editor fills
            // a serialized field. It gets the transform of scene[1], the Target box.
            typeof(AgentController).GetField("target", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(body.AddComponent<AgentController>(), scene[1].transform);
            // clear of a body anywhere in the spawn area, x -1.5..8.5 and z -6.8..-3.5
            scene.Add(Box("Wall", new Vector3(-3f, 3.5f, -5.15f), new Vector3(1f, 3f, 8f)));
            // Worked check: the left wall spans x -3.5 to -2.5 against the body's -2, and this one
            // 9.5 to 10.5 against 9. The back wall spans z -8.8 to -7.8 against -7.3, and the
            // front one -2.5 to -1.5 against -3.
            scene.Add(Box("Wall", new Vector3(10f, 3.5f, -5.15f), new Vector3(1f, 3f, 8f)));
            scene.Add(Box("Wall", new Vector3(3.5f, 3.5f, -8.3f), new Vector3(14f, 3f, 1f)));
            scene.Add(Box("Wall", new Vector3(3.5f, 3.5f, -2f), new Vector3(14f, 3f, 1f)));
        }
        else
        {
            body.transform.position = entrance;
            if (kind == "prior")
                body.AddComponent<AgentControllerPrior>();
            else
                body.AddComponent<AgentControllerReal>();
            // The gate's near face is 2 ahead of the entrance (2.5 less half of 1). The side
            // walls' inner faces are 1 to each side (1.5 less half of 1).
            scene.Add(Box("Gate", entrance + new Vector3(0f, 0f, 2.5f), new Vector3(2f, 3f, 1f)));
            scene.Add(Box("Wall", entrance + new Vector3(-1.5f, 0f, 0f), new Vector3(1f, 3f, 6f)));
            scene.Add(Box("Wall", entrance + new Vector3(1.5f, 0f, 0f), new Vector3(1f, 3f, 6f)));
        }
        // ~0 sets every bit, so Raycast's layer test passes for colliders on any layer.
        body.AddComponent<SonarSim>().detectionMask = ~0;
        return scene;
    }

    private static GameObject Box(string tag, Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject { tag = tag };
        box.transform.position = position;
        // The box joins Physics.colliders through AddComponent, so it can be hit and overlapped as
        // soon as it is built.
        box.AddComponent<Collider>().size = size;
        return box;
    }

    private static string Join(float[] values) => string.Join(", ", Array.ConvertAll(values, value => value.ToString("F2")));
}
