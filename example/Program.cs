using System;

using DnCmd32;

using DnTcc;

namespace Example
{
  /// <summary>
  /// Runs the three tests of DnTccCls on the controller, interface, project folder and report
  /// given as arguments.
  /// </summary>
  class Program
  {
    /// <summary>
    /// Runs each test with handlers that print the messages and answer DNCMDACT_NONE.
    /// </summary>
    static void Main(string[] Args)
    {
      DnTccCls Tcc = new DnTccCls();
      DNCMDEXEC DnCmdExec = new DNCMDEXEC();

      // Handlers
      DnCmdExec.MaxLevel = 9;
      DnCmdExec.Message = (Out, Msg) => Console.WriteLine("  [{0}] {1}", Msg.Level, Msg.Text);
      DnCmdExec.Action = Ctrl => DNCMDACT.DNCMDACT_NONE;

      // Runs
      Show(Tcc, DnCmdExec, Tcc.DnTcc_Execute(Args[0], Args[1], Args[2], 1000, Args[3], DnCmdExec));
      Show(Tcc, DnCmdExec, Tcc.DnTcc_ExecuteInfra(Args[0], Args[1], Args[2], 1000, Args[3], DnCmdExec));
      Show(Tcc, DnCmdExec, Tcc.DnTcc_ExecuteEx(Args[0], Args[1], 1000, (uint)(DNTCC_FLAGS.DNTCC_FLG_TEST_TAP1 | DNTCC_FLAGS.DNTCC_FLG_INFRA_TEST), Args[3], DnCmdExec));
    }

    /// <summary>
    /// Prints a run's return value and final State, and the last error after a nonzero return.
    /// </summary>
    static void Show(DnTccCls Tcc, DNCMDEXEC DnCmdExec, int Return)
    {
      string ErrMsg = "";

      // Result
      Console.WriteLine("Return {0}, State {1}", Return, DnCmdExec.State);
      if (Return != 0)
      {
        Tcc.DnTcc_GetLastError(ref ErrMsg);
        Console.WriteLine("Error: {0}", ErrMsg);
      }
    }
  }
}
