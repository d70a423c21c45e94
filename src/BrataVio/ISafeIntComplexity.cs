namespace BrataVio
{
    /// <summary>
    /// How many slots a SafeInt spreads its value over.
    /// </summary>
    public interface ISafeIntComplexity
    {
        int Length { get; }
    }
}
