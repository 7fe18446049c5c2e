/* Plain stand-in for the three user32 functions the setup wizard calls (SetupForm), for Mono on Linux, where
   there is no user32. No window is ever found by its title, so FindWindow answers 0 and the wizard then
   neither moves nor raises a help window. Built into libuser32.so beside DalleMex.Setup.exe (dllmap in its
   config). */
int FindWindow(const char *className, const char *windowName) { return 0; }
int SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags) { return 0; }
int SetForegroundWindow(void *hWnd) { return 0; }
