/*
 * A plain settable answer to a save prompt, where Save is nullable and may be left unset.
 */
namespace CBusLogicModel.Interface
{
    public class SaveUnitPromptResult : ISaveUnitPromptResult
    {
        public bool? Save { get; set; }

        public bool SaveToDatabase { get; set; }

        public bool SaveToNetwork { get; set; }

        public bool SaveEntireUnit { get; set; }
    }
}
