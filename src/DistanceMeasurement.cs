/*
 * On each physics step, finds the nearest assigned target, maps its distance to a closeness value
 * between 0 and 1, and sends that value through OnMeasure after scaling and offsetting it.
 */
using UnityEngine;
using UnityEngine.Events;

public class DistanceMeasurement : MonoBehaviour
{
    [Header("Distance: 0 = far away, 1 = close")]
    public float Distance;

    public Transform[] targets;
    public float MaxDistance = 100;
    public float Distance_Multiplier =1;
    public float Distance_Additor;
    public UnityFloatEvent OnMeasure;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void FixedUpdate()
    {
        // Starting at MaxDistance caps the result, so targets farther away, null entries or an
        // empty array all yield a Distance of 0.
        float distance = MaxDistance;

        for (int i = 0; i < targets.Length; i++)
        {
            if(targets[i])
            {
                float pDistance = (transform.position - targets[i].transform.position).magnitude;
                distance = Mathf.Min(distance, pDistance);
            }
        }

        // For example, a MaxDistance of 100 with the nearest target at 25 gives 0.75, and a
        // distance of 0 gives 1.
        Distance = 1- (distance/MaxDistance);

        // With a multiplier of 2 and an additor of 1, a closeness of 0.75 is sent as 2.5.
        OnMeasure.Invoke((Distance* Distance_Multiplier)+Distance_Additor);
    }
}
/// <summary>
/// This concrete subclass lets a float-carrying event be serialized and wired up in the Inspector.
/// </summary>
[System.Serializable]
public class UnityFloatEvent : UnityEvent<float> { }
