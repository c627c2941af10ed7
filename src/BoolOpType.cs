/// <summary>
/// Comparison read from the data sheets ("==", "!=", ">=", "<=", ">", "<"); Ignored means no
/// comparison is made.
/// </summary>
public enum BoolOpType
{
    Equal,
    NotEqual,
    GreaterEqual,
    LesserEqual,
    Greater,
    Lesser,
    Ignored
}
