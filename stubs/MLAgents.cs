// A plain stand-in for Unity's ML-Agents package: only what the agents call, plus one decision step
// for the host. There is no trainer or model here, so each decision comes from the agent's Heuristic.
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> observations = new List<float>();

        public void AddObservation(Vector3 observation) => observations.AddRange([observation.x, observation.y, observation.z]);

        public void AddObservation(Quaternion observation) => observations.AddRange([observation.x, observation.y, observation.z, observation.w]);
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSegment<T>(T[] array) where T : struct
    {
        public T this[int index] { get => array[index]; set => array[index] = value; }
    }

    public struct ActionBuffers(float[] continuousActions)
    {
        public ActionSegment<float> ContinuousActions { get; } = new ActionSegment<float>(continuousActions);
    }
}

namespace Unity.MLAgents
{
    public abstract class Agent : MonoBehaviour
    {
        private float reward;
        private bool initialized;

        public int CompletedEpisodes { get; private set; }
        public float LastEpisodeReward { get; private set; }

        public virtual void Initialize() { }

        public virtual void OnEpisodeBegin() { }

        public virtual void CollectObservations(VectorSensor sensor) { }

        public virtual void OnActionReceived(ActionBuffers actions) { }

        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void AddReward(float increment) => reward += increment;

        public float GetCumulativeReward() => reward;

        public void EndEpisode()
        {
            LastEpisodeReward = reward;
            CompletedEpisodes++;
            reward = 0f;
            OnEpisodeBegin();
        }

        // One decision step: observe, decide by Heuristic, act; hands back the observations.
        public float[] Step()
        {
            // Initialize and the first OnEpisodeBegin run here on the first Step, whereas
            // ML-Agents runs them when the agent is enabled.
            if (!initialized)
            {
                initialized = true;
                Initialize();
                OnEpisodeBegin();
            }
            VectorSensor sensor = new VectorSensor();
            CollectObservations(sensor);
            // There are always two continuous actions here, unlike ML-Agents, which sizes the
            // buffer from the behavior's action spec.
            ActionBuffers actions = new ActionBuffers(new float[2]);
            Heuristic(in actions);
            OnActionReceived(actions);
            return sensor.observations.ToArray();
        }
    }
}
