/*
 * A C-Bus group bound to the application passed in, with a level list created empty here that
 * callers can fill but, through its private setter, never replace.
 */
using System.Collections.Generic;
using CBusLogicModel.CBusObjects.BaseObjects;

namespace CBusLogicModel.CBusObjects
{
    public class CBusGroup : CBusBaseObject
    {
        public CBusGroup(CBusApplication application, string address, string name) : base(address, name)
        {
            Application = application;
            Levels = new List<CBusLevel>();
        }

        public CBusApplication Application { get; private set; }

        public List<CBusLevel> Levels { get; private set; }
    }
}
