using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DnCmd32;

using DnTcc;

using Xunit;

namespace DnTcc.Tests
{
  /// <summary>
  /// Runs DnTccCls against the native library's stand-in, stubs/Tcc.c.
  /// </summary>
  public class DnTccTests : IDisposable
  {
    private readonly DnTccCls Tcc = new DnTccCls();
    private readonly string Folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Removes the project folder and the reports in it.
    /// </summary>
    public void Dispose()
    {
      Directory.Delete(Folder, true);
    }

    /// <summary>
    /// A DNCMDEXEC whose Message handler adds each message to Out, a list of its own.
    /// </summary>
    private static DNCMDEXEC NewExec(int MaxLevel)
    {
      DNCMDEXEC DnCmdExec = new DNCMDEXEC();

      DnCmdExec.Out = new List<DNJTMSG>();
      DnCmdExec.Message = (Out, Msg) => ((List<DNJTMSG>)Out).Add(Msg);
      DnCmdExec.MaxLevel = MaxLevel;
      return (DnCmdExec);
    }

    /// <summary>
    /// Runs one test, checks its return, final State and report, and gives back its messages.
    /// </summary>
    private List<DNJTMSG> RunDone(Func<DNCMDEXEC, string, int> Run)
    {
      DNCMDEXEC DnCmdExec = NewExec(9);
      string Report = Path.Combine(Folder, "report.html");
      List<DNJTMSG> Msgs = (List<DNJTMSG>)DnCmdExec.Out;

      Assert.Equal(0, Run(DnCmdExec, Report));
      Assert.Equal(DNCMDSTAT.DNCMDSTAT_DONE, DnCmdExec.State);
      string Html = File.ReadAllText(Report);
      Assert.All(Msgs, Msg => Assert.Contains("<p>" + Msg.Text + "</p>", Html));
      return (Msgs);
    }

    /// <summary>
    /// The full test sends the inputs' messages, with their Level, Id and Code.
    /// </summary>
    [Fact]
    public void ExecuteDeliversInputsMessages()
    {
      List<DNJTMSG> Msgs = RunDone((DnCmdExec, Report) => Tcc.DnTcc_Execute("CTRL1", "USB0", Folder, 1000, Report, DnCmdExec));

      Assert.Equal(new[] { "Full test: controller CTRL1, interface USB0, TCK 1000 kHz", "Project folder " + Folder }, Msgs.Select(Msg => Msg.Text));
      Assert.Equal((DNJMT.DNJMT_INFO, 0, 1u, 1000), (Msgs[0].Type, Msgs[0].Level, Msgs[0].Id, Msgs[0].Code));
      Assert.Equal((1, 2u), (Msgs[1].Level, Msgs[1].Id));
    }

    /// <summary>
    /// The infrastructure test sends the inputs' messages.
    /// </summary>
    [Fact]
    public void ExecuteInfraDeliversInputsMessages()
    {
      List<DNJTMSG> Msgs = RunDone((DnCmdExec, Report) => Tcc.DnTcc_ExecuteInfra("CTRL2", "LAN", Folder, 500, Report, DnCmdExec));

      Assert.Equal(new[] { "Infrastructure test: controller CTRL2, interface LAN, TCK 500 kHz", "Project folder " + Folder }, Msgs.Select(Msg => Msg.Text));
    }

    /// <summary>
    /// The flag-chosen tests send one message per flag, the flag in Code.
    /// </summary>
    [Fact]
    public void ExecuteExDeliversOneMessagePerFlag()
    {
      uint Flags = (uint)(DNTCC_FLAGS.DNTCC_FLG_TEST_TAP2 | DNTCC_FLAGS.DNTCC_FLG_VOLTAGE_TEST);
      List<DNJTMSG> Msgs = RunDone((DnCmdExec, Report) => Tcc.DnTcc_ExecuteEx("CTRL3", "USB1", 2000, Flags, Report, DnCmdExec));

      Assert.Equal(new[] { "Selected tests: controller CTRL3, interface USB1, TCK 2000 kHz", "Flag 0x00000002", "Flag 0x00001000" }, Msgs.Select(Msg => Msg.Text));
      Assert.Equal(new[] { 2, 0x1000 }, Msgs.Skip(1).Select(Msg => Msg.Code));
    }

    /// <summary>
    /// Action gets Ctrl, and its answer reaches the native library, which sends it back as a message.
    /// </summary>
    [Fact]
    public void ActionGetsCtrlAndItsAnswerReachesTheNativeSide()
    {
      DNCMDEXEC DnCmdExec = NewExec(9);
      List<object> Seen = new List<object>();

      DnCmdExec.Ctrl = new object();
      DnCmdExec.Action = Ctrl => { Seen.Add(Ctrl); return ((DNCMDACT)2); };
      Assert.Equal(0, Tcc.DnTcc_Execute("CTRL1", "USB0", Folder, 1000, "", DnCmdExec));

      Assert.Same(DnCmdExec.Ctrl, Assert.Single(Seen));
      DNJTMSG Last = ((List<DNJTMSG>)DnCmdExec.Out).Last();
      Assert.Equal((DNJMT.DNJMT_ACTION, "Action answered 2", 2), (Last.Type, Last.Text, Last.Code));
    }

    /// <summary>
    /// An empty Controller fails with no callback, and DnTcc_GetLastError gives the reason.
    /// </summary>
    [Fact]
    public void EmptyControllerFailsWithLastError()
    {
      DNCMDEXEC DnCmdExec = NewExec(9);
      string ErrMsg = "";

      DnCmdExec.Action = Ctrl => throw new InvalidOperationException();
      Assert.NotEqual(0, Tcc.DnTcc_Execute("", "USB0", Folder, 1000, "", DnCmdExec));

      Assert.Empty((List<DNJTMSG>)DnCmdExec.Out);
      Assert.Equal("No controller given".Length, Tcc.DnTcc_GetLastError(ref ErrMsg));
      Assert.Equal("No controller given", ErrMsg);
    }

    /// <summary>
    /// With no handlers the run goes through without calling back.
    /// </summary>
    [Fact]
    public void NullHandlersRunWithNoCallback()
    {
      DNCMDEXEC DnCmdExec = new DNCMDEXEC();

      Assert.Equal(0, Tcc.DnTcc_ExecuteInfra("CTRL1", "USB0", Folder, 1000, "", DnCmdExec));
      Assert.Equal(DNCMDSTAT.DNCMDSTAT_DONE, DnCmdExec.State);
    }

    /// <summary>
    /// In each run, a handler that sets CmdExit stops the run, sees the running State, and keeps its
    /// CmdExit.
    /// </summary>
    [Fact]
    public void CmdExitFromHandlerAbortsEachRun()
    {
      Func<DNCMDEXEC, int>[] Runs =
      {
        DnCmdExec => Tcc.DnTcc_Execute("CTRL1", "USB0", Folder, 1000, "", DnCmdExec),
        DnCmdExec => Tcc.DnTcc_ExecuteInfra("CTRL1", "USB0", Folder, 1000, "", DnCmdExec),
        DnCmdExec => Tcc.DnTcc_ExecuteEx("CTRL1", "USB0", 1000, 0, "", DnCmdExec),
      };

      foreach (Func<DNCMDEXEC, int> Run in Runs)
      {
        DNCMDEXEC DnCmdExec = NewExec(9);
        List<DNCMDSTAT> States = new List<DNCMDSTAT>();

        DnCmdExec.Message = (Out, Msg) => { States.Add(DnCmdExec.State); DnCmdExec.CmdExit = 1; };
        Assert.NotEqual(0, Run(DnCmdExec));

        Assert.Equal(DNCMDSTAT.DNCMDSTAT_RUNNING, Assert.Single(States));
        Assert.Equal((DNCMDSTAT.DNCMDSTAT_ABORTED, 1u), (DnCmdExec.State, DnCmdExec.CmdExit));
      }
    }

    /// <summary>
    /// Messages above MaxLevel are not sent.
    /// </summary>
    [Fact]
    public void MaxLevelKeepsHigherLevelsOut()
    {
      DNCMDEXEC DnCmdExec = NewExec(0);

      Assert.Equal(0, Tcc.DnTcc_ExecuteEx("CTRL1", "USB0", 1000, 0xFF, "", DnCmdExec));
      Assert.Equal(0, Assert.Single((List<DNJTMSG>)DnCmdExec.Out).Level);
    }
  }
}
