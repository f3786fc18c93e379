/*
 * Identifies a record by an optional long Id, a position Index, or both, with Index -1 meaning no
 * position; instances are mutable and are copied field by field through Copy or Clone.
 */
namespace SuperTicker.PlayerServer.Core
{
    public class RecordIdentifier
    {
        public RecordIdentifier()
        {
            Reset();
        }

        public RecordIdentifier(RecordIdentifier source)
        {
            Copy(source);
        }

        public RecordIdentifier(long? id, int index)
        {
            Id = id;
            Index = index;
        }

        public void Copy(RecordIdentifier source)
        {
            Id = source.Id;
            Index = source.Index;
        }

        public RecordIdentifier Clone()
        {
            return new RecordIdentifier(this);
        }

        public void Set(long? id, int index)
        {
            Id = id;
            Index = index;
        }

        public void Reset()
        {
            Set(default(long?), -1);
        }

        public long? Id { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Either part is enough: (null, 0) is valid, while the reset state (null, -1) is not.
        /// </summary>
        public bool IsValid => Id.HasValue || Index >= 0;
    }
}
