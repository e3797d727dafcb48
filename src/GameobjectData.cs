using UnityEngine;

/// <summary>
/// Data tag on spawnable objects and prefabs: what kind of object it is.
/// </summary>
public class GameobjectData : MonoBehaviour
{
    public enum ObjectClassifier
    {
        None,
        Enemy,
        Obstacle,
        Pickup
    }

    public ObjectClassifier Classifier;
}
