/*
 * Wraps the native TCC library for .NET callers and picks the 32- or 64-bit binding by pointer
 * size. Each Execute method builds a CMDEXEC_cs from the caller's DNCMDEXEC and installs the
 * static callbacks only for handlers the caller set. It keeps both structures in one OutCtrlType,
 * reached through a GCHandle whose value comes back to the callbacks. Around each user handler the
 * callbacks copy State and CmdExit both ways, and after the native call the handle is freed and
 * the final values go back to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Cmd32_cs;

using DnCmd32;

namespace DnTcc
{
  /// <summary>
  /// One heap object shared by both callbacks. DnCmdExec is the caller's side and CmdExec_cs is the
  /// struct the native call works on, so the callbacks can sync the two.
  /// </summary>
  class OutCtrlType
  {
    public DNCMDEXEC DnCmdExec;
    public CMDEXEC_cs CmdExec_cs;
  };

  /// <summary>
  /// These are single-bit values meant to be ORed, e.g. DNTCC_FLG_TEST_TAP1 | DNTCC_FLG_INFRA_TEST
  /// gives 0x101. The uint base type matches the Flags parameter of DnTcc_ExecuteEx.
  /// </summary>
  public enum DNTCC_FLAGS : uint
  {
    DNTCC_FLG_TEST_TAP1 = 0x00000001,
    DNTCC_FLG_TEST_TAP2 = 0x00000002,
    DNTCC_FLG_TEST_TAP3 = 0x00000004,
    DNTCC_FLG_TEST_TAP4 = 0x00000008,
    DNTCC_FLG_37X7_MPV_TAP1 = 0x00000010,
    DNTCC_FLG_37X7_MPV_TAP2 = 0x00000020,
    DNTCC_FLG_37X7_MPV_TAP3 = 0x00000040,
    DNTCC_FLG_37X7_MPV_TAP4 = 0x00000080,
    DNTCC_FLG_INFRA_TEST = 0x00000100,
    DNTCC_FLG_INTER_TEST = 0x00000200,
    DNTCC_FLG_AUX_PINS_TEST = 0x00000400,
    DNTCC_FLG_STAT_IO_TEST = 0x00000800,
    DNTCC_FLG_VOLTAGE_TEST = 0x00001000,
    DNTCC_FLG_JT2147_BO_POD = 0x00010000,
    DNTCC_FLG_NO_SIO_CABLE_INTER = 0x00020000,
    DNTCC_FLG_NO_AUX_READY_TEST = 0x00040000,
    DNTCC_FLG_ASSUME_TAPS_ENABLED = 0x00100000,     // Commute attend que les TAPs soient deja actif
    DNTCC_FLG_LEAVE_TAPS_ENABLED = 0x00200000,      // Laisse les TAPs activ en fin de commutation
  };

  public class DnTccCls
  {
    /// <summary>
    /// These hold the delegates whose function pointers go to native code. A delegate must stay
    /// reachable as long as native code may call through its pointer, and each Execute call
    /// replaces them.
    /// </summary>
    internal DelType_Message MessageDelegate;
    internal DelType_Action ActionDelegate;

    /// <summary>
    /// This is static, so it needs no instance. Out_cs is the GCHandle value stored in
    /// CmdExec.Out_cs, which leads back to the running call's OutCtrlType. It converts the native
    /// record to a DNJTMSG and calls the user's Message with the caller's own Out value.
    /// </summary>
    unsafe internal static void MessageCallback(IntPtr Out_cs, ref JTMSG_cs Msg_cs)
    {
      GCHandle gch = GCHandle.FromIntPtr(Out_cs);
      OutCtrlType Out = (OutCtrlType)(gch.Target);
      DNJTMSG Msg = new DNJTMSG();
    
      // Copy message
      if (Msg_cs.Text != IntPtr.Zero)
      {
        // Copies the native ANSI text into a managed string. A null pointer stays a null Text, not
        // an empty string.
        Msg.Text = Marshal.PtrToStringAnsi(Msg_cs.Text);
      }
      else
      {
        Msg.Text = null;
      }
      Msg.Code = Msg_cs.Code;
      Msg.Id = Msg_cs.Id;
      Msg.Level = Msg_cs.Level;
      Msg.Type = Msg_cs.Type;

      // Update abort state before
      Out.DnCmdExec.CmdExit = Out.CmdExec_cs.CmdExit;
      Out.DnCmdExec.State = Out.CmdExec_cs.State;

      // Callback
      Out.DnCmdExec.Message(Out.DnCmdExec.Out, Msg);

      // Update abort state after
      Out.CmdExec_cs.CmdExit = Out.DnCmdExec.CmdExit;
      // Writes back any abort change the handler made into the struct the native code reads.
      Out.CmdExec_cs.State = Out.DnCmdExec.State;
    }

    /// <summary>
    /// Uses the same handle scheme as MessageCallback. It returns the action chosen by the user's
    /// Action handler, after syncing State and CmdExit around the call.
    /// </summary>
    unsafe internal static DNCMDACT ActionCallback(IntPtr Ctrl_cs)
    {
      GCHandle gch = GCHandle.FromIntPtr(Ctrl_cs);
      OutCtrlType Ctrl = (OutCtrlType)(gch.Target);
      DNCMDACT Act = DNCMDACT.DNCMDACT_NONE;

      // Update abort state before
      Ctrl.DnCmdExec.CmdExit = Ctrl.CmdExec_cs.CmdExit;
      Ctrl.DnCmdExec.State = Ctrl.CmdExec_cs.State;

      Act = Ctrl.DnCmdExec.Action(Ctrl.DnCmdExec.Ctrl);

      // Update abort state after
      Ctrl.CmdExec_cs.CmdExit = Ctrl.DnCmdExec.CmdExit;
      Ctrl.CmdExec_cs.State = Ctrl.DnCmdExec.State;

      return (Act);
    }

    /// <summary>
    /// Passes the native return value through unchanged. State and CmdExit in DnCmdExec are updated
    /// afterwards from the struct the native code used.
    /// </summary>
    public int DnTcc_Execute(string Controller, string CtrlInterface, string JftProjectFolder, int TckFrequency_kHz, string HtmlReportFilename, DNCMDEXEC DnCmdExec)
    {
      int Return;
      CMDEXEC_cs CmdExec = new CMDEXEC_cs();
      OutCtrlType OutCtrl = new OutCtrlType();

      // Set delegates
      this.MessageDelegate = new DelType_Message(MessageCallback);
      this.ActionDelegate = new DelType_Action(ActionCallback);

      // C# TCC Execute structure
      CmdExec.HasC = IntPtr.Zero;
      CmdExec.GetC = IntPtr.Zero;
      // A handler is wired only when the caller set one; otherwise native code gets a null
      // pointer. This matters because MessageCallback calls Message without checking it.
      if (DnCmdExec.Message != null)
      {
        CmdExec.Message = Marshal.GetFunctionPointerForDelegate(this.MessageDelegate);
      }
      else
      {
        CmdExec.Message = IntPtr.Zero;
      }
      if (DnCmdExec.Action != null)
      {
        CmdExec.Action = Marshal.GetFunctionPointerForDelegate(this.ActionDelegate);
      }
      else
      {
        CmdExec.Action = IntPtr.Zero;
      }
      CmdExec.In_cs = IntPtr.Zero;
      CmdExec.MaxLevel = DnCmdExec.MaxLevel;
      CmdExec.State = DnCmdExec.State;
      CmdExec.CmdExit = DnCmdExec.CmdExit;

      // C# TCC Control structure
      OutCtrl.DnCmdExec = DnCmdExec;
      // A Normal handle keeps OutCtrl alive without pinning it; Out_cs and Ctrl_cs carry only the
      // handle value, and the native call gets OutCtrl.CmdExec_cs itself, pinned for the call.
      GCHandle gch = GCHandle.Alloc(OutCtrl, GCHandleType.Normal);
      // Out_cs and Ctrl_cs hold the same handle value, since both callbacks need the one
      // OutCtrlType.
      CmdExec.Out_cs = GCHandle.ToIntPtr(gch);
      CmdExec.Ctrl_cs = GCHandle.ToIntPtr(gch);
      // This copy is made only after the handle values are set. CMDEXEC_cs is a struct, so later
      // edits to CmdExec would not reach the copy the native call uses.
      OutCtrl.CmdExec_cs = CmdExec;

      // Execute
      if (IntPtr.Size == 4)
      {
        // 32-bits library
        Return = TccDll.Tcc_Execute(Controller, CtrlInterface, JftProjectFolder, TckFrequency_kHz, HtmlReportFilename, ref OutCtrl.CmdExec_cs);
      }
      else
      {
        // 64-bits library
        Return = Tcc64Dll.Tcc_Execute(Controller, CtrlInterface, JftProjectFolder, TckFrequency_kHz, HtmlReportFilename, ref OutCtrl.CmdExec_cs);
      }

      // The handle may be freed only after the native call returns, because the callbacks resolve
      // it with FromIntPtr. Without Free, OutCtrl would never be collected.
      gch.Free();

      // Sync
      DnCmdExec.State = OutCtrl.CmdExec_cs.State;
      DnCmdExec.CmdExit = OutCtrl.CmdExec_cs.CmdExit;

      // Return
      return (Return);
    }

    /// <summary>
    /// Follows the same flow as DnTcc_Execute but calls the Tcc_ExecuteInfra entry point.
    /// </summary>
    public int DnTcc_ExecuteInfra(string Controller, string CtrlInterface, string JftProjectFolder, int TckFrequency_kHz, string HtmlReportFilename, DNCMDEXEC DnCmdExec)
    {
      int Return;
      CMDEXEC_cs CmdExec = new CMDEXEC_cs();
      OutCtrlType OutCtrl = new OutCtrlType();

      // Set delegates
      this.MessageDelegate = new DelType_Message(MessageCallback);
      this.ActionDelegate = new DelType_Action(ActionCallback);

      // C# TCC Execute structure
      CmdExec.HasC = IntPtr.Zero;
      CmdExec.GetC = IntPtr.Zero;
      if (DnCmdExec.Message != null)
      {
        CmdExec.Message = Marshal.GetFunctionPointerForDelegate(this.MessageDelegate);
      }
      else
      {
        CmdExec.Message = IntPtr.Zero;
      }
      if (DnCmdExec.Action != null)
      {
        CmdExec.Action = Marshal.GetFunctionPointerForDelegate(this.ActionDelegate);
      }
      else
      {
        CmdExec.Action = IntPtr.Zero;
      }
      CmdExec.In_cs = IntPtr.Zero;
      CmdExec.MaxLevel = DnCmdExec.MaxLevel;
      CmdExec.State = DnCmdExec.State;
      CmdExec.CmdExit = DnCmdExec.CmdExit;

      // C# TCC Control structure
      OutCtrl.DnCmdExec = DnCmdExec;
      GCHandle gch = GCHandle.Alloc(OutCtrl, GCHandleType.Normal);
      CmdExec.Out_cs = GCHandle.ToIntPtr(gch);
      CmdExec.Ctrl_cs = GCHandle.ToIntPtr(gch);
      OutCtrl.CmdExec_cs = CmdExec;

      // Execute
      if (IntPtr.Size == 4)
      {
        // 32-bits library
        Return = TccDll.Tcc_ExecuteInfra(Controller, CtrlInterface, JftProjectFolder, TckFrequency_kHz, HtmlReportFilename, ref OutCtrl.CmdExec_cs);
      }
      else
      {
        // 64-bits library
        Return = Tcc64Dll.Tcc_ExecuteInfra(Controller, CtrlInterface, JftProjectFolder, TckFrequency_kHz, HtmlReportFilename, ref OutCtrl.CmdExec_cs);
      }

      gch.Free();

      // Sync
      DnCmdExec.State = OutCtrl.CmdExec_cs.State;
      DnCmdExec.CmdExit = OutCtrl.CmdExec_cs.CmdExit;

      // Return
      return (Return);
    }

    /// <summary>
    /// Fills a 1024-character buffer from the native library, passing Capacity as its limit. ErrMsg
    /// receives the text, and the native return code is passed through.
    /// </summary>
    public int DnTcc_GetLastError(ref string ErrMsg)
    {
      int Return;
      StringBuilder Err = new StringBuilder(1024);

      // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this picks the binding that
      // matches the process.
      if (IntPtr.Size == 4)
      {
        // 32-bits library
        Return = TccDll.Tcc_GetLastError(Err, Err.Capacity);
      }
      else
      {
        // 64-bits library
        Return = Tcc64Dll.Tcc_GetLastError(Err, Err.Capacity);
      }
      ErrMsg = Err.ToString();

      return (Return);
    }

    /// <summary>
    /// Follows the same flow as DnTcc_Execute without a project folder. Flags goes to Tcc_ExecuteEx
    /// unchanged.
    /// </summary>
    public int DnTcc_ExecuteEx(string Controller, string CtrlInterface, int TckFrequency_kHz, uint Flags, string HtmlReportFilename, DNCMDEXEC DnCmdExec)
    {
      int Return;
      CMDEXEC_cs CmdExec = new CMDEXEC_cs();
      OutCtrlType OutCtrl = new OutCtrlType();
 
      // Set delegates
      this.MessageDelegate = new DelType_Message(MessageCallback);
      this.ActionDelegate = new DelType_Action(ActionCallback);

      // C# TCC Execute structure
      CmdExec.HasC = IntPtr.Zero;
      CmdExec.GetC = IntPtr.Zero;
      if (DnCmdExec.Message != null)
      {
        CmdExec.Message = Marshal.GetFunctionPointerForDelegate(this.MessageDelegate);
      }
      else
      {
        CmdExec.Message = IntPtr.Zero;
      }
      if (DnCmdExec.Action != null)
      {
        CmdExec.Action = Marshal.GetFunctionPointerForDelegate(this.ActionDelegate);
      }
      else
      {
        CmdExec.Action = IntPtr.Zero;
      }
      CmdExec.In_cs = IntPtr.Zero;
      CmdExec.MaxLevel = DnCmdExec.MaxLevel;
      CmdExec.State = DnCmdExec.State;
      CmdExec.CmdExit = DnCmdExec.CmdExit;
 
      // C# TCC Control structure
      OutCtrl.DnCmdExec = DnCmdExec;
      GCHandle gch = GCHandle.Alloc(OutCtrl, GCHandleType.Normal);
      CmdExec.Out_cs = GCHandle.ToIntPtr(gch);
      CmdExec.Ctrl_cs = GCHandle.ToIntPtr(gch);
      OutCtrl.CmdExec_cs = CmdExec;

      // Execute
      if (IntPtr.Size == 4)
      {
        // 32-bits library
        Return = TccDll.Tcc_ExecuteEx(Controller, CtrlInterface, TckFrequency_kHz, Flags, HtmlReportFilename, ref OutCtrl.CmdExec_cs);
      }
      else
      {
        // 64-bits library
        Return = Tcc64Dll.Tcc_ExecuteEx(Controller, CtrlInterface, TckFrequency_kHz, Flags, HtmlReportFilename, ref OutCtrl.CmdExec_cs);
      }

      gch.Free();

      // Sync
      DnCmdExec.State = OutCtrl.CmdExec_cs.State;
      DnCmdExec.CmdExit = OutCtrl.CmdExec_cs.CmdExit;
 
      // Return
      return (Return);
    }
   }
}
