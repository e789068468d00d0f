using UnityEngine;

/// <summary>
/// Sweeps one ray per step across the sector and keeps a noisy distance per step.
/// </summary>
public class SonarSim : MonoBehaviour
{
    [Header("Sonar Settings")]
    [SerializeField] private int stepsPerRevolution = 30;
    public float range = 10f;
    public float noiseLevel = 0.1f;
    public float rotationSpeed = 10f;

    [Header("Sector Scanning")]
    public float startAngle = -45f;
    public float endAngle = 45f;

    public LayerMask detectionMask;

    private float[] sonarReadings;
    private int currentStep;
    private float timeSinceLastStep;

    void Start()
    {
        // A stepsPerRevolution of zero makes the step modulo in Update throw.
        sonarReadings = new float[stepsPerRevolution];
    }

    void Update()
    {
        timeSinceLastStep += Time.deltaTime;
        // rotationSpeed is steps per second: 10 gives a ping every 0.1 s; at 0 no ping fires.
        float stepDuration = 1f / rotationSpeed;

        if (timeSinceLastStep >= stepDuration)
        {
            // Resetting to zero drops the overshoot, so at most one ping fires per frame.
            timeSinceLastStep = 0f;
            SimulateSonarPing();
            currentStep = (currentStep + 1) % stepsPerRevolution;
        }
    }

    void SimulateSonarPing()
    {
        // With the defaults, 90 / 30 = 3 degrees per step, so angles run from -45 to 42.
        float angleStep = (endAngle - startAngle) / stepsPerRevolution;
        float currentAngle = startAngle + currentStep * angleStep;

        Vector3 direction = Quaternion.Euler(0f, currentAngle, 0f) * transform.forward;

        Ray ray = new Ray(transform.position, direction);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, range, detectionMask))
        {
            float distance = hit.distance + Random.Range(-noiseLevel, noiseLevel);
            // Noise can push a hit below zero or past range; the clamp keeps it within 0..range.
            sonarReadings[currentStep] = Mathf.Clamp(distance, 0f, range);
        }
        else
        {
            // A miss reads between range - noiseLevel and range.
            sonarReadings[currentStep] = range + Random.Range(-noiseLevel, 0f); // slightly short
        }
    }

    public float[] GetSonarReadings()
    {
        // Returns the live array, so callers see later pings and any writes they make change it.
        return sonarReadings;
    }

    public void ResetSonar()
    {
        // Reset all sonar readings to a value that simulates no detection (just max range + noise, no false detections)
        for (int i = 0; i < sonarReadings.Length; i++)
        {
            sonarReadings[i] = range + Random.Range(-noiseLevel, 0f); // Simulates "nothing detected within range"
        }
        currentStep = 0; // Reset sweep to start
        timeSinceLastStep = 0f; // Reset timer so sonar starts a new sweep immediately
    }

    // Sonar line visualization
    void OnDrawGizmos()
    {
        if (sonarReadings == null)
            return;

        float angleStep = (endAngle - startAngle) / stepsPerRevolution;

        for (int i = 0; i < stepsPerRevolution; i++)
        {
            float angle = startAngle + i * angleStep;
            Vector3 direction = Quaternion.Euler(0f, angle, 0f) * transform.forward;
            Vector3 hitPoint = transform.position + direction * sonarReadings[i]; // Cast to the sonar readings values (updated distance)

            if (i == currentStep - 1) // Draw red line when sonar reaches hit
            {
                Gizmos.color = Color.red;
            }
            else // Draw cyan line to simulate actual RADAR on Sonar (just for visualization)
            {
                Gizmos.color = Color.cyan;
            }

            Gizmos.DrawLine(transform.position, hitPoint);
            Gizmos.DrawSphere(hitPoint, 0.05f);
        }

        // Show sector border
        Gizmos.color = Color.green;
        Vector3 startDir = Quaternion.Euler(0f, startAngle, 0f) * transform.forward * range;
        Vector3 endDir = Quaternion.Euler(0f, endAngle, 0f) * transform.forward * range;

        // Sector lines
        Gizmos.DrawLine(transform.position, transform.position + startDir);
        Gizmos.DrawLine(transform.position, transform.position + endDir);
    }
}
