/// <summary>
/// Base of the gem token items. It is a Gemstone, so GemstoneCarrier's DownCast&lt;Gemstone&gt; previews them.
/// </summary>
public class Core : Gemstone
{ }
