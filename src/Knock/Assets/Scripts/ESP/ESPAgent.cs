/*
 * Trains a Rigidbody agent to reach a target. Each episode the agent and the target are placed at
 * independent random points in the same box. Two continuous actions turn and drive the agent. A
 * trigger contact ends the episode with +10 for the Target tag or -5 for the Wall tag. The only
 * observation is the agent's own local position, three floats.
 */
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class AgentController : Agent
{
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private Transform target;
    private Rigidbody rb;
    

    public override void Initialize()
    {
        rb = GetComponent<Rigidbody>();
    }

    public override void OnEpisodeBegin()
    {
        // The agent and the target below each draw x from -1.5 to 8.5 and z from -6.8 to -3.5, at
        // height 3.5, so they can land close together.
        transform.localPosition = new Vector3(
            Random.Range(-1.5f, 8.5f),
            3.5f,
            Random.Range(-6.8f, -3.5f)
        );
        transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        target.localPosition = new Vector3(
            Random.Range(-1.5f, 8.5f),
            3.5f,
            Random.Range(-6.8f, -3.5f)
        );
    }

    public override void CollectObservations(VectorSensor sensor)
    { 
        sensor.AddObservation(transform.localPosition);
    }

    public override void OnActionReceived(ActionBuffers actions)
    {
        float rotate = actions.ContinuousActions[0];
        float forward = actions.ContinuousActions[1];

        // With moveSpeed 5, forward 1 and deltaTime 0.02, the agent moves 0.1 units per action.
        // Turning is not time-scaled, so rotate 1 turns 5 degrees.
        rb.MovePosition(rb.position + transform.forward * forward * moveSpeed * Time.deltaTime);
        transform.Rotate(0f, rotate * moveSpeed, 0f, Space.Self);
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var continuousActionsOut = actionsOut.ContinuousActions;
        // Index 0 (Horizontal) drives rotation and index 1 (Vertical) drives forward motion,
        // matching the order read in OnActionReceived.
        continuousActionsOut[0] = Input.GetAxisRaw("Horizontal");
        continuousActionsOut[1] = Input.GetAxisRaw("Vertical");
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Target")
        {
            AddReward(10.0f);
            EndEpisode();
        }

        if (other.gameObject.tag == "Wall")
        {
            AddReward(-5.0f);
            EndEpisode();
        }
    }

}
