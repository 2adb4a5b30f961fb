// Stand-in for the Thrift 0.9 C# runtime, written for this project (no registry serves a usable one).
// Upstream keeps TBase in Thrift.Protocol; generated files that import only Thrift.Protocol rely on that.
namespace Thrift.Protocol
{
    /// <summary>A generated struct: reads and writes itself through a protocol.</summary>
    public interface TBase
    {
        void Read(TProtocol iprot);
        void Write(TProtocol oprot);
    }
}
