using System.Collections.Generic;
using CBusLogicModel.CBusObjects;
using CBusLogicModel.CBusObjects.BaseObjects;

namespace CBusLogicModel
{
    public class CBusApplication : CBusBaseObject
    {
        public CBusApplication(CBusNetwork network, string address, string name) : base(address, name)
        {
            Network = network;
            Groups = new List<CBusGroup>();
        }

        public CBusNetwork Network { get; private set; }

        public List<CBusGroup> Groups { get; private set; }
    }
}
