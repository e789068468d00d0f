/*
 * Trains a Rigidbody agent that starts each episode at one fixed pose, turns and drives from two
 * continuous actions, and ends the episode on a trigger contact: +10 for the Gate tag, -5 for the
 * Wall tag. It observes 13 floats: local position (3), local rotation quaternion (4), and linear
 * and angular velocity (3 each). Both velocities are estimated from the pose change since the
 * previous observation call, which stores the current pose as its last step.
 */
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class AgentControllerPrior : Agent
{
    [SerializeField] private float moveSpeed = 3f;
    private Rigidbody rb;
    private Vector3 lastPosition;
    private Quaternion lastRotation;
    

    public override void Initialize()
    {
        rb = GetComponent<Rigidbody>();

        // Seeds the stored pose so that the first velocity estimate has a baseline.
        lastPosition = transform.localPosition;
        lastRotation = transform.localRotation;
    }

     public override void OnEpisodeBegin()
    {
        // The stored pose is not reset here, so the first observation of an episode measures the
        // jump from the previous episode's last observed pose.
        transform.localPosition = new Vector3(4.275f, -0.313f, -2.442f); // entrance sound source
        transform.localRotation = new Quaternion(0f, 0f, 0f, 0f);
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    void FixedUpdate()
    {
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        sensor.AddObservation(transform.localPosition);
        sensor.AddObservation(transform.localRotation);

        Vector3 deltaPosition = transform.localPosition - lastPosition;
        // This assumes one fixed step between observations: moving 0.06 units with fixedDeltaTime
        // 0.02 reads as 3 units per second.
        Vector3 linearVelocity = deltaPosition / Time.fixedDeltaTime;
        sensor.AddObservation(linearVelocity);  // Add the linear velocity as an observation

        // Calculate the angular difference between the current and last rotation
        Quaternion deltaRotation = transform.localRotation * Quaternion.Inverse(lastRotation);
        Vector3 angularDifference = deltaRotation.eulerAngles;

        // Normalize the angle to the range of -180 to 180 degrees
        angularDifference.x = angularDifference.x > 180 ? angularDifference.x - 360 : angularDifference.x;
        angularDifference.y = angularDifference.y > 180 ? angularDifference.y - 360 : angularDifference.y;
        angularDifference.z = angularDifference.z > 180 ? angularDifference.z - 360 : angularDifference.z;

        // Convert the angular difference to angular velocity (deg/s)
        Vector3 angularVelocity = angularDifference / Time.fixedDeltaTime;

        // Add the angular velocity to the sensor observation
        sensor.AddObservation(angularVelocity);  // Add the angular velocity as an observation
        // Storing the pose only after the deltas are computed makes the next call measure the
        // interval since this one. Moving these two lines above the deltas would make both
        // velocities zero.
        lastPosition = transform.localPosition;
        lastRotation = transform.localRotation;
    }

    public override void OnActionReceived(ActionBuffers actions)
    {
        float rotate = actions.ContinuousActions[0];
        float forward = actions.ContinuousActions[1];

        // With moveSpeed 3, forward 1 and deltaTime 0.02, the agent advances 0.06 units per
        // action. The turn is rotate * moveSpeed degrees, not scaled by time.
        rb.MovePosition(rb.position + transform.forward * forward * moveSpeed * Time.deltaTime);
        transform.Rotate(0f, rotate * moveSpeed, 0f, Space.Self);
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var continuousActionsOut = actionsOut.ContinuousActions;
        continuousActionsOut[0] = Input.GetAxisRaw("Horizontal");
        continuousActionsOut[1] = Input.GetAxisRaw("Vertical");
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Gate")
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
