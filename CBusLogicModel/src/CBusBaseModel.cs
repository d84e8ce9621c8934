namespace CBusLogicModel
{
    /// <summary>
    /// Base of the models the view models edit (ViewModelBase.Unit).
    /// </summary>
    public abstract class CBusBaseModel
    {
        public string ProjectName { get; protected set; }

        public string NetworkAddress { get; protected set; }
    }
}
