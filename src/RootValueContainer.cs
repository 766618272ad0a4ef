/// <summary>
/// Resolves a value from parsed text: "this" yields the This container; otherwise This is tried,
/// then Parent, and an advanced text.I marks which one matched.
/// </summary>
public class RootValueContainer : IValueContainer
{
    public IValueContainer This;
    public IValueContainer Parent;

    public EvalVariable GetValue(ref TextParser text)
    {
        if (text.Match("this"))
        {
            return EvalVariable.Create(This);
        }

        var valRet = EvalVariable.Invalid;
        var beginAt = text.I;

        valRet = This.GetValue(ref text);
        if (beginAt != text.I)
            return valRet;

        valRet = Parent.GetValue(ref text);
        if (beginAt != text.I)
            return valRet;

        return valRet;
    }
}
