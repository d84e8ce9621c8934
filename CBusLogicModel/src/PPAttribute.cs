namespace CBusLogicModel
{
    /// <summary>
    /// One programming parameter of a unit, as C-Gate's pp get returns it.
    /// </summary>
    public class PPAttribute
    {
        public PPAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
