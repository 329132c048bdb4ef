namespace Core.Utils
{
    /// <summary>
    /// Comparison of a fired trigger value against an interest's value (MenuObserver).
    /// </summary>
    public enum Operator
    {
        EQUAL,
        LESSTHAN,
        GREATER
    }
}
