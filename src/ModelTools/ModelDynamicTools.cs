/*
 * Reactive cells and a collection that load themselves from a binary stream and then apply patches
 * read from the same kind of stream. A scalar cell treats a patch as a full new value. Model and
 * data cells read a short command that chooses between clearing, replacing or patching in place.
 * The collection reads a command that is either an element index or an add, remove or clear.
 */
using ZergRush;
using Mathfp;
using System.IO;
using System;


namespace ModelTools
{
    public class Int64Cell : Cell<Int64>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadInt64();
        }
        /// <summary>
        /// For a scalar, the patch payload is simply the new value, in the same layout as a full
        /// read.
        /// </summary>
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class UInt64Cell : Cell<UInt64>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadUInt64();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class Int32Cell : Cell<Int32>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadInt32();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class UInt32Cell : Cell<UInt32>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadUInt32();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class Int16Cell : Cell<Int16>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadInt16();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class UInt16Cell : Cell<UInt16>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadUInt16();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class ByteCell : Cell<byte>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadByte();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class BoolCell : Cell<bool>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadBoolean();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class FloatCell : Cell<float>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadSingle();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class FixedPointCell : Cell<FixedPoint>, IDynamicModel {
        public void ReadFromStream(BinaryReader stream) {
            // The stream holds the raw 32-bit representation rather than a scaled number, so the
            // value is rebuilt with FromRaw.
            value = FixedPoint.FromRaw(stream.ReadInt32());
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class StringCell : Cell<string>, IDynamicModel {
        public StringCell(){}
        public StringCell(string t) : base(t) { }
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadFentatiaString();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    public class EnumCell<T> : Cell<T>, IDynamicModel where T : struct {
        public void ReadFromStream(BinaryReader stream) {
            value = stream.ReadEnum<T>();
        }
        public void RunPatch(BinaryReader stream) {
            ReadFromStream (stream);
        }
    }

    /// <summary>
    /// A full read starts with a presence flag: false stores null and true reads a new T.
    /// </summary>
    public class ModelCell<T> : Cell<T>, IDynamicModel where T : DynamicModel, new() {
        public void ReadFromStream(BinaryReader stream) {
            if(stream.ReadBoolean())
                value = DynamicModel.NewFromStream<T>(stream);
            else
                value = null;
        }
        /// <summary>
        /// Command 0 patches the current value in place and so needs a non-null value; -10 sets
        /// null and -11 replaces the value with a model read from the stream. Any other command
        /// throws.
        /// </summary>
        public void RunPatch(BinaryReader stream) {
            var action = stream.ReadInt16();
            if(action == 0) {
                value.RunPatch(stream);
            }else if (action == -10) {
                value = null;
            }else if (action == -11) {
                value = DynamicModel.NewFromStream<T>(stream);
            }else {
                throw new Exception("ModelCell<" + typeof(T).Name + ">. invalid FieldId value or unrecognized command in : " + action);
            }
        }
    }

    public class DataCell<T> : Cell<T>, IDynamicModel where T : IDeserializable, new() {
        public void ReadFromStream(BinaryReader stream) {
            if(stream.ReadBoolean())
                value = DynamicModel.NewFromStream<T>(stream);
            else
                value = default(T);
        }
        /// <summary>
        /// Inner patching (command 0) is refused because the content is an immutable
        /// IDeserializable; only -10 (reset to default) and -11 (replace) are accepted.
        /// </summary>
        public void RunPatch(BinaryReader stream) {
            var action = stream.ReadInt16();
            if(action == 0)
                throw new Exception("It is not possible to have inner patch for immutable content, something went really wrong");
            if (action == -10) {
                value = default(T);
            }else if (action == -11) {
                value = DynamicModel.NewFromStream<T>(stream);
            }else {
                throw new Exception("ModelCell<" + typeof(T).Name + ">. invalid FieldId value or unrecognized command in : " + action);
            }
        }
    }

    public class DynamicCollection<T> : ReactiveCollection<T>, IDynamicModel where T : IDeserializable, new() {
        /// <summary>
        /// Reads the backing list directly, hiding the base Count.
        /// </summary>
        public new int Count { get { return data_.Count; } }

        public void ReadFromStream(BinaryReader stream) {
            // Replaces the whole contents with a list read as a 16-bit count followed by that many
            // items.
            Reset(stream.ReadList<T>());
        }
        public void RunPatch(BinaryReader stream) {
            // A non-negative command is an element index: 2 forwards the rest of the patch to the
            // third element, which must implement IPatchable. -2 appends a newly read item, -3
            // removes at an index read next as a 16-bit value, and -5 clears; -1, -4 and anything
            // below -5 throw.
            var action = stream.ReadInt16();
            if (action >= 0){ 
                ((IPatchable)this.data_[action]).RunPatch(stream);
            } else if(action == -2) {                 // Add
                var item = new T();
                item.ReadFromStream(stream);
                Add(item);
            } else if(action == -3) {                 // Remove
                RemoveAt(stream.ReadInt16());
            } else if(action == -5) {                 // Clear
                base.Reset(null);
            } else {
                throw new Exception("DynamicCollection<" + typeof(T).Name + ">. invalid FieldId value or unrecognized command : " + action);
            }
        }
    }
}
