namespace D
{
    /// <summary>The kinds of shape descriptions: point, compound, rectangle, segment, mesh and circle.</summary>
    public interface Jq
    {
    }

    /// <summary>
    /// Like Jq, these have no members and only mark a kind.
    /// </summary>
    public interface Jr
    {
    }

    public interface Js
    {
    }

    public interface JR
    {
    }

    public interface JS
    {
    }

    public interface JT
    {
    }
}
