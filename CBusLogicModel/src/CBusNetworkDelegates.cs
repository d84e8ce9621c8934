/*
 * Delegate signatures for requests a network raises toward its host, taking one to five strings.
 * In the signatures with an out parameter, C# makes the handler assign result on every path before
 * it returns, so the caller always reads a value afterwards, though that value may be null.
 */
namespace CBusLogicModel
{
    // Requests a network forwards to the host. The out forms hand the host's answer back.
    public delegate void CBusRequestHandlerString(string value);
    public delegate void CBusRequestHandlerTwoString(string value1, string value2);
    public delegate void CBusRequestHandlerThreeString(string value1, string value2, string value3);
    public delegate void CBusRequestHandlerFourString(string value1, string value2, string value3, string value4);
    public delegate void CBusRequestHandlerFiveString(string value1, string value2, string value3, string value4, string value5);
    public delegate void CBusRequestHandlerReturnOneString(out string result);
    public delegate void CBusRequestHandlerStringReturnString(string value, out string result);
    public delegate void CBusRequestHandlerTwoStringReturnString(string value1, string value2, out string result);
    public delegate void CBusRequestHandlerThreeStringReturnString(string value1, string value2, string value3, out string result);
}
