/*
 * Stand-in for the native Tcc64 library, which drives a hardware test controller that can't be
 * had here. It drives no controller: it checks the inputs, sends messages made from them through
 * the caller's callbacks, honours MaxLevel and CmdExit, and writes the messages it sent as an
 * HTML report. Built with gcc into libTcc64.so by stubs/Tcc.targets.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

/* Mirrors JTMSG_cs */
typedef struct
{
  int32_t Type;
  int32_t Level;
  uint32_t Id;
  const char *Text;
  int32_t Code;
} JTMSG;

/* Mirrors CMDEXEC_cs */
typedef struct
{
  void *HasC;
  void *GetC;
  void (*Message)(void *Out, JTMSG *Msg);
  int32_t (*Action)(void *Ctrl);
  void *In;
  void *Out;
  void *Ctrl;
  int32_t MaxLevel;
  int32_t State;
  uint32_t CmdExit;
} CMDEXEC;

/* Values of DNJMT and DNCMDSTAT */
enum { JMT_INFO = 0, JMT_ACTION = 1 };
enum { STAT_RUNNING = 1, STAT_ABORTED = 2, STAT_DONE = 3 };

static char LastError[256];

/* Keeps the reason of a failed run for Tcc_GetLastError */
static int Fail(const char *Reason, const char *Arg)
{
  snprintf(LastError, sizeof(LastError), Reason, Arg);
  return (1);
}

/* Sends one message within MaxLevel and adds it to the report; nonzero when CmdExit asks to stop */
static int Send(CMDEXEC *Exec, FILE *Html, int32_t Type, int32_t Level, uint32_t Id, int32_t Code, const char *Text)
{
  JTMSG Msg = { Type, Level, Id, Text, Code };

  if (Exec->Message == NULL || Level > Exec->MaxLevel)
  {
    return (0);
  }
  Exec->Message(Exec->Out, &Msg);
  if (Html != NULL)
  {
    fprintf(Html, "<p>%s</p>\n", Text);
  }
  return (Exec->CmdExit != 0);
}

/* One run: Tcc_ExecuteEx has no Folder and sends a message per flag bit instead */
static int Run(const char *Name, const char *Controller, const char *Interface, int HasFolder, const char *Folder, int Tck, uint32_t Flags, const char *Report, CMDEXEC *Exec)
{
  char Text[1024];
  struct stat Info;
  FILE *Html = NULL;
  int Stop = 0;
  int Bit;

  if (Controller == NULL || Controller[0] == 0)
  {
    return (Fail("No controller given", ""));
  }
  if (HasFolder && (Folder == NULL || stat(Folder, &Info) != 0 || !S_ISDIR(Info.st_mode)))
  {
    return (Fail("Project folder not found: %s", Folder == NULL ? "" : Folder));
  }
  if (Report != NULL && Report[0] != 0 && (Html = fopen(Report, "w")) == NULL)
  {
    return (Fail("Cannot write report %s", Report));
  }
  if (Html != NULL)
  {
    fprintf(Html, "<html><head><title>%s</title></head><body>\n", Name);
  }
  Exec->State = STAT_RUNNING;

  snprintf(Text, sizeof(Text), "%s: controller %s, interface %s, TCK %d kHz", Name, Controller, Interface == NULL ? "" : Interface, Tck);
  Stop = Send(Exec, Html, JMT_INFO, 0, 1, Tck, Text);
  if (!Stop && HasFolder)
  {
    snprintf(Text, sizeof(Text), "Project folder %s", Folder);
    Stop = Send(Exec, Html, JMT_INFO, 1, 2, 0, Text);
  }
  for (Bit = 0; Bit < 32 && !Stop; Bit++)
  {
    if (Flags & (1u << Bit))
    {
      snprintf(Text, sizeof(Text), "Flag 0x%08X", 1u << Bit);
      Stop = Send(Exec, Html, JMT_INFO, 1, 3, (int32_t)(1u << Bit), Text);
    }
  }
  if (!Stop && Exec->Action != NULL)
  {
    int32_t Act = Exec->Action(Exec->Ctrl);

    Stop = (Exec->CmdExit != 0);
    if (!Stop)
    {
      snprintf(Text, sizeof(Text), "Action answered %d", Act);
      Stop = Send(Exec, Html, JMT_ACTION, 0, 4, Act, Text);
    }
  }

  if (Html != NULL)
  {
    fprintf(Html, "</body></html>\n");
    fclose(Html);
  }
  if (Stop)
  {
    Exec->State = STAT_ABORTED;
    return (Fail("%s aborted", Name));
  }
  Exec->State = STAT_DONE;
  return (0);
}

int Tcc_Execute(const char *Controller, const char *CtrlInterface, const char *JftProjectFolder, int TckFrequency_kHz, const char *HtmlReportFilename, CMDEXEC *CmdExec)
{
  return (Run("Full test", Controller, CtrlInterface, 1, JftProjectFolder, TckFrequency_kHz, 0, HtmlReportFilename, CmdExec));
}

int Tcc_ExecuteInfra(const char *Controller, const char *CtrlInterface, const char *JftProjectFolder, int TckFrequency_kHz, const char *HtmlReportFilename, CMDEXEC *CmdExec)
{
  return (Run("Infrastructure test", Controller, CtrlInterface, 1, JftProjectFolder, TckFrequency_kHz, 0, HtmlReportFilename, CmdExec));
}

int Tcc_ExecuteEx(const char *Controller, const char *CtrlInterface, int TckFrequency_kHz, uint32_t Flags, const char *HtmlReportFilename, CMDEXEC *CmdExec)
{
  return (Run("Selected tests", Controller, CtrlInterface, 0, NULL, TckFrequency_kHz, Flags, HtmlReportFilename, CmdExec));
}

int Tcc_GetLastError(char *Err, int Size)
{
  snprintf(Err, Size, "%s", LastError);
  return ((int)strlen(LastError));
}
