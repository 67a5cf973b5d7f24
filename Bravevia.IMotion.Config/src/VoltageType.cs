namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// Leading underscores make the voltage names valid identifiers. _110V is the default.
    /// </summary>
    public enum VoltageType
    {
        _110V,
        _220V,
        _380V
    }
}
