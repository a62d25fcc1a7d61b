/*
 * Declares the callback signatures and struct layouts exchanged with the native TCC library.
 * CMDEXEC_cs carries callback pointers, context handles and abort state, and JTMSG_cs carries one
 * message.
 */
using System;

using DnCmd32;

namespace Cmd32_cs
{
  unsafe internal delegate uint DelType_HasC(IntPtr In_cs);
  unsafe internal delegate int DelType_GetC(IntPtr In_cs);
  unsafe internal delegate void DelType_Message(IntPtr Out_cs, ref JTMSG_cs Msg);
  unsafe internal delegate DNCMDACT DelType_Action(IntPtr Ctrl_cs);

  struct JTMSG_cs
  {
    public DNJMT Type;
    public Int32 Level;
    public UInt32 Id;
    public IntPtr Text;
    public Int32 Code;
  };

  /// <summary>
  /// The fields keep C#'s default sequential struct layout, so their order must match the native
  /// structure.
  /// </summary>
  struct CMDEXEC_cs
  {
    public IntPtr HasC;
    public IntPtr GetC;          // Available but not used
    public IntPtr Message;
    public IntPtr Action;
    public IntPtr In_cs;         // Not used in C#
    public IntPtr Out_cs;
    public IntPtr Ctrl_cs;
    public Int32 MaxLevel;
    public DNCMDSTAT State;
    public UInt32 CmdExit;
  };
}
