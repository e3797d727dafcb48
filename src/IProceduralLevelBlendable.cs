/// <summary>
/// Interface for any MonoBehaviour that wants to receive blending updates.
/// </summary>
public interface IProceduralLevelBlendable
{
    /// <summary>
    /// Applies the given blend factor.
    /// </summary>
    /// <param name="blendFactor">Blend factor to apply.</param>
    void ApplyBlending(float blendFactor);
}
