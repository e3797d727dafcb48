/// <summary>
/// Nine chart intervals take implicit values 0 to 8, so inserting one shifts later values.
/// </summary>
public enum ChartResolution
{
    _1m,
    _5m,
    _15m,
    _30m,
    _1h,
    _4h,
    _12h,
    _1d,
    _1w
}
