/*
 * Builds a label request in one of four forms and reports success only on RspCode OK. With
 * UnicodeVersion set, the label is UTF-8 encoded and sent as raw hex. Otherwise Options picks the
 * text, dynamic or icon form, and each form has its own trailing fields. All forms share a head
 * made of CmdID, Application, ApplicationAddress, Language, GroupNumber, the action selector, and
 * F followed by Variant. The text form cuts TextLabel in place, so the field can differ after a
 * send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SharpLogger;

namespace SharpCGateCommunicator
{
    public class CommandLabel : CGateCommand
    {
        /// <summary>
        /// The Timeout override returns this field; the default is ten seconds.
        /// </summary>
        public Int32 LabelCmdTimeout = 10000; //miliseconds

        public override int Timeout
        {
            get
            {
                return LabelCmdTimeout;
            }
        }

        protected override void Prepare()
        {
            //proto format: [CmdID]<Appl> LABEL <AppAddr> <Lang> <GrpNum> <ActSel> F<Var> <Opt>

            string ActionString = ActionSelector < 0 ? "-" : ActionSelector.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A negative ActionSelector is sent as "-": -1 gives "-" and 3 gives "3".
            // UnicodeVersion is tested before Options, so Options is ignored when UnicodeVersion
            // is true.
            if (UnicodeVersion)
            {
                //raw hex format: [CmdID]<Appl> UNICODELABEL <AppAddr> <Lang> <GrpNum> <ActSel> F<Var> raw <byte [byte ...]>
                byte[] labelBytes = Encoding.UTF8.GetBytes(TextLabel); //Unicode encoding (using UTF-8), not ASCII.
                // Each byte becomes two uppercase hex digits with no separator, so "Hi" gives
                // bytes 0x48 0x69 and the text "4869". A null TextLabel makes GetBytes throw.
                string labelString = labelBytes.Aggregate("", (current, b) => current + string.Format("{0:X2}",b));
                SendData = "[" + CmdID + "]" + Application + " UNICODELABEL " + ApplicationAddress + " " +
                           Language + " " + GroupNumber + " " + ActionString + " F" + Variant +
                           " raw " + labelString;
            }
            else
            {
                //text format: [CmdID]<Appl> LABEL <AppAddr> <Lang> <GrpNum> <ActSel> F<Var> 00 <byte [byte ...]>
                // Options is compared case-sensitively; an unknown value is only logged, and
                // SendData is left as it was.
                switch (Options)
                {
                    // Cutting to 14 characters writes back into TextLabel, so a 20-character label
                    // stays at 14 characters on the instance afterwards. A null TextLabel throws
                    // at the Length check.
                    case "text":
                        //text option holds up to 14 characters.
                        if (TextLabel.Length > 14)
                            TextLabel = TextLabel.Substring(0, 14);
                        Encoding encode;
                        try
                        {
                            // The exception fallbacks make GetBytes throw for any character
                            // outside ISO-8859-1 instead of substituting one. Only a failure to
                            // get the encoding itself falls back to Encoding.Default, which is
                            // obtained without these fallbacks.
                            encode = Encoding.GetEncoding("ISO-8859-1", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                        }
                        catch (Exception)
                        {
                            encode = Encoding.Default;
                        }
                        byte[] textBytes = encode.GetBytes(TextLabel); //ISO-8859-1 with error checking
                        // The hex form is the same as in the UNICODELABEL branch, but it follows
                        // the fixed "00" field.
                        string textString = textBytes.Aggregate("", (current, b) => current + string.Format("{0:X2}", b));
                        SendData = "[" + CmdID + "]" + Application + " LABEL " + ApplicationAddress + " " + Language +
                                   " " + GroupNumber + " " + ActionString + " F" + Variant + " 00 " + textString;
                        break;
                    // IconBytes is sent as given, with no encoding or checking, after the four
                    // numeric icon fields.
                    case "dynamic":
                        //typed hex format: [CmdID]<Appl> LABEL <AppAddr> <Lang> <GrpNum> <ActSel> F<Var> dynamic <IcSel> <Width> <Height> <VertOff> <byte [byte ...]>
                        SendData = "[" + CmdID + "]" + Application + " LABEL " + ApplicationAddress + " " + Language + " " + GroupNumber + " " + ActionString + " F" + Variant + " dynamic " + IconSelector + " " + IconWidth + " " + IconHeight + " " + VerticalOffset + " " + IconBytes;
                        break;
                    // Only IconSelector follows the head; TextLabel and the size fields are not
                    // used.
                    case "icon":
                        //[CmdID]<Appl> LABEL <AppAddr> <Lang> <GrpNum> <ActSel> F<Var> icon <IcSel>
                        SendData = "[" + CmdID + "]" + Application + " LABEL " + ApplicationAddress + " " + Language + " " + GroupNumber + " " + ActionString + " F" + Variant + " icon " + IconSelector;
                        break;
                    default:
                        Log.Error("CommandLabel unknown options: " + Options);
                        break;
                }
            }
        }

        protected override void ProcessResponses()
        {
            Log.Debug("Process from" + this.GetType());
            Log.Debug("Rsp.RspString=" + Rsp.RspString);

            if (Rsp.CmdRspStatus == RspStatus.Timeout)
            {
                Rsp.Result.Status = ResultStatus.Timeout;
                return;
            }

            switch (Rsp.Result.RspCode)
            {
                case (int)RspCodeEnum.InvalidRsp:
                    Rsp.Result.Status = ResultStatus.InvalidRsp;
                    break;
                // OK is the only success code, and no data is added to the result.
                case (int)RspCodeEnum.OK:
                    Rsp.Result.Status = ResultStatus.Succ;
                    break;
                default:
                    Rsp.Result.Status = ResultStatus.Failed;
                    Rsp.Result.Dict.Add("ErrorNo", Rsp.Result.RspCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    List<string> errList = Rsp.GetRspStrList(Rsp.Result.RspCode);
                    Rsp.Result.Dict.Add("ErrorString", errList == null ? null : CatString(errList));
                    break;
            }
        }

        public bool UnicodeVersion;
        public String Application;
        public String ApplicationAddress;
        public Int32 Language;
        public Int32 GroupNumber;
        public Int32 ActionSelector;
        public Int32 Variant;
        public String Options;
        public String TextLabel;
        public Int32 IconSelector;
        public Int32 IconWidth;
        public Int32 IconHeight;
        public Int32 VerticalOffset;
        public String IconBytes;
    };
}
