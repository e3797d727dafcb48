/// <summary>
/// Lets an RNG table and an integer start value be both assigned and read back.
/// </summary>
public interface IRequireRNGProvider
{
    RNG RNGTable { get; set;  }
    int StartValue { get; set; }
}
