/// <summary>
/// Settings of a procedurally generated (Substance) material, stored with its database entry.
/// </summary>
[System.Serializable]
public class SubstanceMaterialEntry
{
}
