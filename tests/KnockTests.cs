using System;
using System.Collections.Generic;
using System.IO;
using Unity.MLAgents;
using UnityEngine;
using Xunit;

// The stand-ins keep the world, keyboard and console in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class KnockTests : IDisposable
{
    private readonly List<GameObject> scene = new List<GameObject>();

    /// <summary>
    /// Destroy takes each built object's colliders out of the static list. Input.axes is not
    /// cleared, but Program.Step sets both axes every time.
    /// </summary>
    public void Dispose() => scene.ForEach(UnityEngine.Object.Destroy);

    private Agent Build(string kind)
    {
        scene.AddRange(Program.BuildScene(kind));
        return scene[0].GetComponent<Agent>();
    }

    // Drives on until the episode ends; hands back its reward.
    private static float DriveUntilEnd(Agent agent, float horizontal)
    {
        int episodes = agent.CompletedEpisodes;
        // At most 200 steps; if no episode has ended by then, the assert below fails.
        for (int i = 0; i < 200 && agent.CompletedEpisodes == episodes; i++)
        {
            Program.Step(agent, horizontal, 1f);
        }
        Assert.Equal(episodes + 1, agent.CompletedEpisodes);
        return agent.LastEpisodeReward;
    }

    [Fact]
    public void ControllerObservesTurnsRespawnsInAreaAndIsRewardedAtTargetAndWall()
    {
        Agent agent = Build("controller");
        // the first target may spawn on the body
        Program.Step(agent, 0f, 0f);
        // The origin lies outside the spawn area (z 0 against -6.8 to -3.5), so the target is
        // clear of the body.
        scene[1].transform.position = Vector3.zero;
        float[] observations = Program.Step(agent, 1f, 0f);
        Vector3 position = scene[0].transform.position;
        Assert.Equal(new[] { position.x, position.y, position.z }, observations);
        // One step at full turn leaves a yaw of 5 degrees.
        Assert.Equal(5f, scene[0].transform.localRotation.eulerAngles.y, 3);
        Rigidbody body = scene[0].GetComponent<Rigidbody>();
        for (int episode = 0; episode < 20; episode++)
        {
            // Nonzero speeds that EndEpisode must clear.
            body.velocity = body.angularVelocity = Vector3.forward;
            agent.EndEpisode();
            Assert.Equal(Vector3.zero, body.velocity + body.angularVelocity);
            Assert.Equal(Quaternion.identity, scene[0].transform.localRotation);
            foreach (GameObject placed in scene[..2])
            {
                position = placed.transform.position;
                Assert.True(position.x >= -1.5f && position.x <= 8.5f && position.y == 3.5f && position.z >= -6.8f && position.z <= -3.5f);
            }
        }
        // Both boxes are 1 wide, so centres 0.95 apart already overlap.
        scene[1].transform.position = scene[0].transform.position + new Vector3(0f, 0f, 0.95f);
        Assert.Equal(10f, DriveUntilEnd(agent, 0f));
        // EndEpisode stored the running reward and then zeroed it.
        Assert.Equal(0f, agent.GetCumulativeReward());
        scene[1].transform.position = Vector3.zero;
        Assert.Equal(-5f, DriveUntilEnd(agent, 0f));
    }

    [Theory]
    [InlineData("prior", 3f)]
    [InlineData("real", 1f)]
    public void EntranceAgentObservesThirteenAndIsRewardedAtGateAndWall(string kind, float moveSpeed)
    {
        Agent agent = Build(kind);
        // Observations are collected before the action, so the first step reports the start state:
        // the entrance, the identity rotation and six zeros.
        Assert.Equal(new[] { 4.275f, -0.313f, -2.442f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f, 0f }, Program.Step(agent, 1f, 1f));
        float[] observations = Program.Step(agent, 0f, 1f);
        Assert.Equal(moveSpeed, observations[9], 3);
        // For example, 3 / 0.02 = 150 for the prior agent and 1 / 0.02 = 50 for the real one.
        Assert.Equal(moveSpeed / Time.fixedDeltaTime, observations[11], 2);
        Assert.Equal(10f, DriveUntilEnd(agent, 0f));
        Assert.Equal(Quaternion.identity, scene[0].transform.localRotation);
        Assert.Equal(-5f, DriveUntilEnd(agent, 1f));
    }

    // The prior scene's sonar, pinging every second update: the left wall is 1 to the side, the gate 2 ahead.
    private SonarSim StartSonar(float noiseLevel)
    {
        Build("prior");
        SonarSim sonar = scene[0].GetComponent<SonarSim>();
        sonar.rotationSpeed = 25f;
        sonar.noiseLevel = noiseLevel;
        scene[0].SendMessage("Start");
        return sonar;
    }

    private float[] Update(int count)
    {
        for (int i = 0; i < count; i++)
        {
            scene[0].SendMessage("Update");
        }
        return scene[0].GetComponent<SonarSim>().GetSonarReadings();
    }

    [Fact]
    public void SonarReadsHitsAndMissesAcrossTheSectorAndWraps()
    {
        SonarSim sonar = StartSonar(0f);
        Assert.Equal(0f, Update(1)[0]);
        // √2 ≈ 1.414 is the distance to a face 1 to the side along a ray 45 degrees off it.
        Assert.Equal(MathF.Sqrt(2f), Update(1)[0], 4);
        // The gate's near face is 2.5 - 0.5 = 2 ahead of the entrance.
        Assert.Equal(2f, Update(58)[15], 4);
        sonar.range = 1f;
        Assert.Equal(1f, Update(2)[0]);
    }

    [Fact]
    public void ResetSonarRestoresRangeFirstAngleAndTimer()
    {
        SonarSim sonar = StartSonar(0.1f);
        Update(7);
        sonar.ResetSonar();
        Assert.All(Update(1), reading => Assert.InRange(reading, 9.9f, 10f));
        // √2 ≈ 1.414 again, within the 0.1 noise.
        Assert.InRange(Update(1)[0], 1.3f, 1.52f);
    }

    [Fact]
    public void GizmosDrawNothingBeforeStartThenEachReadingAndTheBorders()
    {
        TextWriter console = Console.Out;
        StringWriter drawn = new StringWriter();
        // Gizmo lines go to standard output, so it is captured here and put back before the
        // asserts.
        Console.SetOut(drawn);
        Build("prior");
        scene[0].SendMessage("OnDrawGizmos");
        Assert.Equal("", drawn.ToString());
        scene[0].SendMessage("Start");
        Update(6);
        scene[0].SendMessage("OnDrawGizmos");
        Console.SetOut(console);
        string[] lines = drawn.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(62, lines.Length);
        Assert.All(lines[..2], line => Assert.Contains(Color.red.ToString(), line));
        Assert.All(lines[2..60], line => Assert.Contains(Color.cyan.ToString(), line));
        Assert.All(lines[60..], line => Assert.Contains(Color.green.ToString(), line));
    }
}
