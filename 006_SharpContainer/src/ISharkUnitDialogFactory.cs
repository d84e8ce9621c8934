/*
 * Declares parameterless, bool, string, IntPtr and out-string delegate signatures that are hidden
 * from COM, and a COM-visible dispatch interface for creating, showing, saving, transferring and
 * closing unit and label dialogs. COM clients reach the interface only through IDispatch, so calls
 * are resolved by name or dispatch id at run time. The members from FormClosedEvent onward carry
 * fixed dispatch ids from 1 to 20, while the runtime assigns ids to the earlier ones.
 */
#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace SharpContainer
{
	/// <summary>
	/// ComVisible(false) keeps each of these delegate types out of the exported type library, so
	/// only managed code can use them, not COM clients of the interface below.
	/// </summary>
	[ComVisible(false)]
   public delegate void SharkPitEventHandler();
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerBool(bool boolean);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerString(string stringParameter);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerTwoString(string stringParameter1, string stringParameter2);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerThreeString(string stringParameter1, string stringParameter2,
                                                        string stringparameter3);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerFourString(string stringParameter1, string stringParameter2,
                                                       string stringparameter3, string stringparameter4);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerFiveString(string stringParameter1, string stringParameter2,
                                                       string stringparameter3, string stringparameter4,
                                                       string stringparameter5);
	/// <summary>
	/// A handler for a delegate with out parameters must assign each of them before it returns, and
	/// the invoker reads the value back after the call.
	/// </summary>
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerTwoStringReturnString(string stringParameter1, string stringParameter2,
                                                                  out string outStringParameter);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerThreeStringReturnString(string stringParameter1, string stringParameter2,
                                                                    string stringparameterThree,
                                                                    out string outStringParameter);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerReturnOneString(out string outStringParameterOne);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerReturnTwoString(out string outStringParameterOne,
                                                            out string outStringParameterTwo);
	[ComVisible(false)]
   public delegate void SharkPitApplicationChangedEvent();
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerIntPtr(IntPtr intPtr);
	[ComVisible(false)]
   public delegate void SharkPitEventHandlerStringReturnString(string stringParameter1, out string outStringParameter);

   /// <summary>
   /// The Guid fixes the interface identity that COM clients bind to, and InterfaceIsIDispatch
   /// exposes it only as a dispatch interface; changing either breaks clients already built against
   /// it.
   /// </summary>
   [ComVisible(true)]
   [Guid("1EF096A0-7D8E-4596-8157-F233A1128942"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
   public interface ISharkUnitDialogFactory
   {
      bool DoNothing();

      // Label Stuff
      IntPtr CreateLabelDialog(string projectName, string networkAddress, string connectionAddress,
                               string portNumber, IntPtr hwnd);

      /// <summary>
      /// IDispatch has no overloading, so COM exports this second overload under a decorated name
      /// such as CreateLabelDialog_2, and late-bound callers must use that name; reordering the
      /// overloads changes which one keeps the plain name.
      /// </summary>
      IntPtr CreateLabelDialog(string projectName, string networkAddress, string appAddress, string groupAddress,
                               string connectionAddress, string portNumber, IntPtr hwnd);

      // Unit Stuff
      IntPtr CreateUnitDialog(string projectName, string networkAddress, string unitAddress, bool databaseUnit,
                              string connectionAddress, string portNumber, string unitCaption,
                              IntPtr hwnd);

      IntPtr CreateUnitsDialogWithDefault(string projectName, string networkAddress, string unitAddressList,
                                          bool databaseUnit, string connectionAddress, string portNumber,
                                          string unitCaption, IntPtr hwnd);

      bool ShowUnitDialog();
      /// <summary>
      /// The same overload rule applies here, so one of the two ShowUnitDialog members is seen by
      /// COM under a suffixed name.
      /// </summary>
      bool ShowUnitDialog(string unitID);

      void ShowUnitDialogByFormText(string formText, IntPtr windowHandle);

      void SaveUnit(string unitID, bool database, bool physical, bool saveUnit);

      void SaveUnitForGlobalProgramming(string formText, string unitAddress);

      void UpdateDatabase(bool applications, bool units, bool levels, bool labels, string string1, string string2);

      void CloseDialog(string unitID);

      void TransferUnit(string projectName, string networkAddress, string unitAddress, bool databaseUnit,
                        string connectionAddress, string portNumber);

      IntPtr ReturnWindowHandle(string unitID);

      // Event to notify when a form is closed
      [DispId(1)]
      void FormClosedEvent();

      /// <summary>
      /// Each member from here on pins its dispatch id; clients that cache ids keep working only
      /// while each number stays with the same member and none is reused.
      /// </summary>
      [DispId(2)]
      void FormSaveUnitEvent(bool b);

      /// <summary>
      /// Over IDispatch the out string is passed by reference, so the caller supplies a slot and
      /// reads newApp back after the call.
      /// </summary>
      [DispId(3)]
      void AddSharpApplicationEvent(string app, out string newApp);

      [DispId(4)]
      void EditSharpApplicationEvent(string app);

      [DispId(5)]
      void AddSharpGroupEvent(string app, string group, out string newGroup);

      [DispId(6)]
      void EditSharpGroupEvent(string app, string group);

      [DispId(7)]
      void AddSharpLevelEvent(string app, string group, string level, out string newLevel);

      [DispId(8)]
      void EditSharpLevelEvent(string app, string group, string level);

      [DispId(9)]
      void DynamicLabels(string application, string group, string level, string flavourID, string Language);

      [DispId(10)]
      void ShowHelp(string contextID);
      [DispId(11)]    
      void ShowTransferProgress(string progress, string message);
      [DispId(12)]
      void DynamicLabelsWithoutText(string application, string group,  string flavourID, string Language);
      /// <summary>
      /// A single call returns both barcode and serial to the caller.
      /// </summary>
      [DispId(13)]
      void ScanBarcodeEvent(out string barcode, out string serial);
      [DispId(14)]
      void SetDefaultLanguage(string language);
      [DispId(15)]
      void AddLanguage(out string result);
      [DispId(16)]
      void BringToFrontEvent (string contextID);
      [DispId(17)]
      void FormUnitLoadedReady(IntPtr unitForm);
      [DispId(18)]
      void ExceptionNotification(string stackTrace);
      [DispId(19)]
      void CloseTransferProgress();
      /// <summary>
      /// Id 20 is the highest in use, so a member added after this needs an id not already taken to
      /// leave existing ids unchanged.
      /// </summary>
      [DispId(20)]
      void DynamicLabelsHidden(string application, string group, string level, string flavourID, string Language);
   }
}
