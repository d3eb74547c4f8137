using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in statics, as a Unity game does: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestSetup
{
    // As the game does at its start (StatePreInit), before anything is serialized: protobuf-net learns the
    // contract types' subtypes once, which it cannot after a type was first serialized.
    [ModuleInitializer]
    internal static void InitializeContractTypes()
    {
        // The return value is not checked here; the serializer test asserts it.
        App.Serialization.MagicSerializer.InitializeContractTypes();
    }
}
