/// <summary>
/// Base for master rows: each subclass supplies a string Id, and ToString prints the type name
/// followed by the properties text in literal braces.
/// </summary>
public abstract class GenData
{
    public abstract string Id { get; }

    protected GenData()
    {
    }
    public override string ToString()
    {
        return string.Format("{0}{{{1}}}", base.ToString(), this.ToStringProperties(",", "{0}={1}"));
    }
}
