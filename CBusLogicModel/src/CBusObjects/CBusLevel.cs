using CBusLogicModel.CBusObjects.BaseObjects;

namespace CBusLogicModel.CBusObjects
{
    public class CBusLevel : CBusBaseObject
    {
        public CBusLevel(CBusGroup group, string address, string name) : base(address, name)
        {
            Group = group;
        }

        public CBusGroup Group { get; private set; }

        /// <summary>
        /// A level is shown by its address, so a combo can select it by the address string.
        /// </summary>
        public override string ToString()
        {
            return Address;
        }
    }
}
