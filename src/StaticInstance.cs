/// <summary>
/// One shared instance per closed type, for scratch objects such as a temporary list. Users clear
/// it before use and must not hold on to it.
/// </summary>
public static class StaticInstance<T> where T : new()
{
    public static readonly T Item = new T();
}
