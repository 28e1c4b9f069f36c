namespace Shared.Common.Models
{
    /// <summary>
    /// The constraint makes TDerived the implementing type itself, so New returns that concrete
    /// type.
    /// </summary>
    public interface IFactory<TSelf, TDerived>
    where TDerived : IFactory<TSelf, TDerived>
    {
        static abstract TDerived New(TSelf self);
    }
}
