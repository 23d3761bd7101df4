namespace VelraVex
{
    /// <summary>
    /// A per-language target of a field; only its target name is shared.
    /// </summary>
    public interface ITargetField : ITargetNameable
    {
    }

    /// <summary>
    /// A property: found among the type's variables and read or written through its accessors.
    /// </summary>
    public interface IMemberProperty : IMember, IHasValueType, IHasGetSetMethods, IVariable, INameable
    {
    }

    public interface SMemberProperty : IMemberProperty
    {
    }

    public interface UMemberProperty : IMemberProperty
    {
    }

    public interface UMemberIndexer : IMemberIndexer
    {
    }
}
