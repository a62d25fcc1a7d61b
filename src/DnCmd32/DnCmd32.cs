using System;

namespace DnCmd32
{
  /// <summary>
  /// Kind of a message sent by the native library.
  /// </summary>
  public enum DNJMT : Int32
  {
    DNJMT_INFO = 0,
    DNJMT_ACTION = 1,
  };

  /// <summary>
  /// Run state, set by the native library and carried both ways between it and the handlers.
  /// </summary>
  public enum DNCMDSTAT : Int32
  {
    DNCMDSTAT_RUNNING = 1,
    DNCMDSTAT_ABORTED = 2,
    DNCMDSTAT_DONE = 3,
  };

  /// <summary>
  /// Answer of the Action handler, handed back to the native library unchanged.
  /// </summary>
  public enum DNCMDACT : Int32
  {
    DNCMDACT_NONE = 0,
  };

  /// <summary>
  /// One message of the native library, copied into managed fields.
  /// </summary>
  public class DNJTMSG
  {
    public DNJMT Type;
    public Int32 Level;
    public UInt32 Id;
    public string Text;
    public Int32 Code;
  };

  /// <summary>
  /// Message handler; Out is DNCMDEXEC.Out, handed back unchanged.
  /// </summary>
  public delegate void DelType_DnMessage(object Out, DNJTMSG Msg);

  /// <summary>
  /// Action handler; Ctrl is DNCMDEXEC.Ctrl, handed back unchanged.
  /// </summary>
  public delegate DNCMDACT DelType_DnAction(object Ctrl);

  /// <summary>
  /// The caller's side of a run: its handlers, their objects, the highest message level wanted
  /// and the abort state.
  /// </summary>
  public class DNCMDEXEC
  {
    public DelType_DnMessage Message;
    public DelType_DnAction Action;
    public object Out;
    public object Ctrl;
    public Int32 MaxLevel;
    public DNCMDSTAT State;
    public UInt32 CmdExit;
  };
}
