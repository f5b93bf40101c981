using Xunit;

namespace ELVABEX_C5.Tests
{
    /// <summary>
    /// Tests that share the handlers' singletons, the messenger or the FTDI stand-in's device list.
    /// </summary>
    [CollectionDefinition("Shared singletons", DisableParallelization = true)]
    public class SharedSingletons
    {
    }
}
