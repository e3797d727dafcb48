public interface IItemDropEntry
{
    // Properties to track RNG source and starting value
    IRNGSeedProvider Seed { set; get; }
    /// <summary>
    /// Seed and start value are set separately and both precede SetItem.
    /// </summary>
    IRNGStartValueProvider StartValue { set; get; }

    // Method to set up the item for drop
    void SetItem();
}
