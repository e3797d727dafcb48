/// <summary>
/// What generating a Substance material gives at runtime; never saved.
/// </summary>
public class SubstanceGenerationResult
{
}
