/*
 * Plain data holder that pairs a number with a content string.
 */
namespace MVVMBase
{
    public class ConfirmException
    {
        public int Number { get; set; }

        public string Content { get; set; }
    }
}
