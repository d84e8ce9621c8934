using System.Globalization;

namespace CBusLogicModel.CBusObjects.BaseObjects
{
    /// <summary>
    /// Common part of applications, groups and levels: the address within the parent object and
    /// the name (TagName) from the C-Gate database.
    /// </summary>
    public abstract class CBusBaseObject
    {
        protected CBusBaseObject(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; protected set; }

        /// <summary>
        /// The address as a number; -1 when it is not numeric.
        /// </summary>
        public int AddressAsInt
        {
            get
            {
                int value;
                return int.TryParse(Address, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : -1;
            }
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
