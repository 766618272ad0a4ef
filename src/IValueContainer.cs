/// <summary>
/// A source of named values for routine expressions.
/// </summary>
public interface IValueContainer
{
    /// <summary>
    /// If the text at text.I names one of this container's values, moves text.I past the name and
    /// returns the value. Otherwise leaves text.I where it was and returns EvalVariable.Invalid.
    /// </summary>
    EvalVariable GetValue(ref TextParser text);
}
