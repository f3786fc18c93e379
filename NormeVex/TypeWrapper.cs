namespace NormeVex
{
    /// <summary>
    /// A value with the name of its type, written to JSON as {"value": ..., "type": ...}.
    /// </summary>
    public class TypeWrapper<TValue, TType>
    {
        public TypeWrapper(TValue value, TType type)
        {
            this.value = value;
            this.type = type;
        }

        public TValue value { get; }

        public TType type { get; }
    }
}
