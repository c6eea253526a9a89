/*
 * Two lists held in the NFF header stream: named guidance IDs with the kind of alignment each
 * names, and the file's guidance alignments. Each list writes a 16-bit count and then, for each
 * entry, a 32-bit guidance ID and one byte (the alignment type or the header flags), and reads
 * that same layout back. The save and load orders must therefore match. Adding an alignment,
 * including while loading, hands it to the owning file, which numbers any alignment whose ID is
 * -1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SVxConverter.NFF.Linework;
using TTMLib;

namespace SVxConverter.NFF
{
    /// <summary>
    /// A guidance ID and the kind of alignment that it names.
    /// </summary>
    public class TNFFNamedGuidanceID
    {
        public int GuidanceID;
        public TNFFGuidanceAlignmentType GuidanceAlignmentType;
    }

    public class TNFFNamedGuidanceIDList : List<TNFFNamedGuidanceID>
    {
        /// <summary>
        /// With duplicate IDs the earliest entry wins; no match gives null.
        /// </summary>
        public TNFFNamedGuidanceID Locate(int AGuidanceID)
        {
            return this.FirstOrDefault(named => named.GuidanceID == AGuidanceID);
        }

        public void SaveToStream(Stream stream)
        {
            StreamHelper.WriteWordToStream(stream, (ushort)Count);
            foreach (TNFFNamedGuidanceID named in this)
            {
                StreamHelper.WriteIntegerToStream(stream, named.GuidanceID);
                StreamHelper.WriteByteToStream(stream, (byte)named.GuidanceAlignmentType);
            }
        }

        public void LoadFromStream(Stream stream)
        {
            ushort count = StreamHelper.ReadWordFromStream(stream);
            for (int i = 0; i < count; i++)
            {
                // Loading appends to whatever the list already holds; it does not clear it first.
                Add(new TNFFNamedGuidanceID
                {
                    GuidanceID = StreamHelper.ReadIntegerFromStream(stream),
                    GuidanceAlignmentType = (TNFFGuidanceAlignmentType)StreamHelper.ReadByteFromStream(stream)
                });
            }
        }
    }

    /// <summary>
    /// The guidance alignments of a file; each one added is registered with the file.
    /// </summary>
    public class TNFFGuidableAlignmentEntityList : List<TNFFGuidableAlignmentEntity>
    {
        private readonly TNFFFile FOwner;

        internal TNFFGuidableAlignmentEntityList(TNFFFile AOwner)
        {
            FOwner = AOwner;
        }

        /// <summary>
        /// Because `new` hides List.Add, the file is told only when Add is called through this
        /// type; a call through a List&lt;TNFFGuidableAlignmentEntity&gt; reference skips
        /// registration.
        /// </summary>
        public new void Add(TNFFGuidableAlignmentEntity Entity)
        {
            base.Add(Entity);
            // TNFFFile's version takes the highest ID in the list, which already holds this
            // entity, plus one: with IDs 3 and 5 present, an entity with -1 gets 6.
            FOwner.GuidableAlignmentEntityRegistered(Entity);
        }

        public void SaveToStream(Stream stream)
        {
            StreamHelper.WriteWordToStream(stream, (ushort)Count);
            foreach (TNFFGuidableAlignmentEntity alignment in this)
            {
                StreamHelper.WriteIntegerToStream(stream, alignment.GuidanceID);
                StreamHelper.WriteByteToStream(stream, alignment.HeaderFlags);
            }
        }

        public void LoadFromStream(Stream stream)
        {
            ushort count = StreamHelper.ReadWordFromStream(stream);
            for (int i = 0; i < count; i++)
            {
                // Loaded entries pass through Add, so a stored ID of -1 is renumbered as it is
                // read.
                Add(new TNFFGuidableAlignmentEntity
                {
                    GuidanceID = StreamHelper.ReadIntegerFromStream(stream),
                    HeaderFlags = StreamHelper.ReadByteFromStream(stream)
                });
            }
        }
    }
}
