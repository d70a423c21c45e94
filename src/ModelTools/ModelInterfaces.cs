using System.IO;


namespace ModelTools
{
    /// <summary>
    /// Reads its whole state from the stream, in the order the server writes it.
    /// </summary>
    public interface IDeserializable {
        void ReadFromStream(BinaryReader stream);
    }

    /// <summary>
    /// Applies one patch command read from the stream to the state it already holds.
    /// </summary>
    public interface IPatchable {
        void RunPatch(BinaryReader stream);
    }

    public interface IDynamicModel : IDeserializable, IPatchable {
    }
}
