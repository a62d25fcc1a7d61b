using System;
using System.Runtime.InteropServices;
using System.Text;

using Cmd32_cs;

namespace DnTcc
{
  /// <summary>
  /// Calls of the native library for 32-bit processes (Tcc.dll, libTcc.so).
  /// </summary>
  internal static class TccDll
  {
    /// <summary>
    /// Runs the full test.
    /// </summary>
    [DllImport("Tcc")]
    internal static extern int Tcc_Execute(string Controller, string CtrlInterface, string JftProjectFolder, int TckFrequency_kHz, string HtmlReportFilename, ref CMDEXEC_cs CmdExec);

    /// <summary>
    /// Runs the infrastructure test.
    /// </summary>
    [DllImport("Tcc")]
    internal static extern int Tcc_ExecuteInfra(string Controller, string CtrlInterface, string JftProjectFolder, int TckFrequency_kHz, string HtmlReportFilename, ref CMDEXEC_cs CmdExec);

    /// <summary>
    /// Runs the tests chosen by Flags.
    /// </summary>
    [DllImport("Tcc")]
    internal static extern int Tcc_ExecuteEx(string Controller, string CtrlInterface, int TckFrequency_kHz, uint Flags, string HtmlReportFilename, ref CMDEXEC_cs CmdExec);

    /// <summary>
    /// Copies the last error's text into Err, within Size characters.
    /// </summary>
    [DllImport("Tcc")]
    internal static extern int Tcc_GetLastError(StringBuilder Err, int Size);
  }

  /// <summary>
  /// Calls of the native library for 64-bit processes (Tcc64.dll, libTcc64.so).
  /// </summary>
  internal static class Tcc64Dll
  {
    /// <summary>
    /// Runs the full test.
    /// </summary>
    [DllImport("Tcc64")]
    internal static extern int Tcc_Execute(string Controller, string CtrlInterface, string JftProjectFolder, int TckFrequency_kHz, string HtmlReportFilename, ref CMDEXEC_cs CmdExec);

    /// <summary>
    /// Runs the infrastructure test.
    /// </summary>
    [DllImport("Tcc64")]
    internal static extern int Tcc_ExecuteInfra(string Controller, string CtrlInterface, string JftProjectFolder, int TckFrequency_kHz, string HtmlReportFilename, ref CMDEXEC_cs CmdExec);

    /// <summary>
    /// Runs the tests chosen by Flags.
    /// </summary>
    [DllImport("Tcc64")]
    internal static extern int Tcc_ExecuteEx(string Controller, string CtrlInterface, int TckFrequency_kHz, uint Flags, string HtmlReportFilename, ref CMDEXEC_cs CmdExec);

    /// <summary>
    /// Copies the last error's text into Err, within Size characters.
    /// </summary>
    [DllImport("Tcc64")]
    internal static extern int Tcc_GetLastError(StringBuilder Err, int Size);
  }
}
