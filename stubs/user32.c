/* Stand-in for Windows' user32: only the call that the tray client makes. There is no window
   manager focus rule to relax here, so the grant always succeeds. */
int AllowSetForegroundWindow(int dwProcessId)
{
  (void) dwProcessId;
  return 1;
}
