namespace CBusLogicModel
{
    /// <summary>
    /// One programming parameter of a unit, as C-Gate's pp get returns it. IsChanged tells
    /// whether Value differs from the value last read from or written to C-Gate.
    /// </summary>
    public class PPAttribute
    {
        public PPAttribute(string name, string value)
        {
            Name = name;
            Value = value;
            OriginalValue = value;
        }

        public string Name { get; private set; }

        public string Value { get; set; }

        public string OriginalValue { get; private set; }

        public bool IsChanged
        {
            get { return Value != OriginalValue; }
        }

        /// <summary>
        /// Marks the current value as the one C-Gate holds.
        /// </summary>
        public void AcceptChanges()
        {
            OriginalValue = Value;
        }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
