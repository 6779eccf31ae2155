// Stand-in for the .NET Framework assembly System.AddIn.Contract, for Mono alone: the run-time
// names of the two interfaces that MapInfo.Types implements and returns. Nothing calls their
// members in process, so they declare none.
namespace System.AddIn.Contract
{
    public interface IContract
    {
    }

    public interface INativeHandleContract : IContract
    {
    }
}
