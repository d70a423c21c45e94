/*
 * Holds an 8-byte message header made of a magic number, an opcode and a payload length, and
 * converts it to and from bytes through Network's struct helpers. Sequential layout with Pack = 1
 * places the fields back to back without padding: 4 bytes of magic, 2 of opcode and 2 of length.
 * The properties read and write the inner struct, so the opcode is stored as a ushort and Length
 * caps at 65535. The parameterless constructor leaves every field zero, and Deserialize replaces
 * all three at once.
 */
using System.Runtime.InteropServices;
using Assets.Scripts.Shared;

namespace Assets.Scripts.Network
{
    public sealed class Header
    {
        public const uint MsgMagic = Network.MAGIC;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Data
        {
            public uint Magic;
            public ushort Opcode;
            public ushort Length;
        }

        private Data _data;

        public Header()
        {
        }

        public Header(uint magic, OpcodeTypeEnum opcode, ushort length)
        {
            Magic = magic;
            Opcode = opcode;
            Length = length;
        }

        public uint Magic
        {
            get { return _data.Magic; }
            set { _data.Magic = value; }
        }

        public OpcodeTypeEnum Opcode
        {
            get { return (OpcodeTypeEnum) _data.Opcode; }
            set { _data.Opcode = (ushort) value; }
        }

        public ushort Length
        {
            get { return _data.Length; }
            set { _data.Length = value; }
        }

        public byte[] Serialize()
        {
            return Network.SerializeSimpleStruct(_data);
        }

        public void Deserialize(byte[] buffer, int offset, int length)
        {
            _data = Network.DeserializeSimpleStruct<Data>(buffer, offset, length);
        }

        public byte[] GetBytes()
        {
            return Serialize();
        }
    }
}
