namespace CBusLogicModel.Interface
{
    public interface ISaveUnitPromptResult
    {
        /// <summary>
        /// true: save; false or null: the prompt was cancelled.
        /// </summary>
        bool? Save { get; }

        bool SaveToDatabase { get; }

        bool SaveToNetwork { get; }

        bool SaveEntireUnit { get; }
    }
}
