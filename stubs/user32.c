/* Stand-in for the Windows library user32, which does not exist under Mono.
   Built into libuser32.so beside the program by src/descargaDependencia.csproj.
   There are no Windows windows here: FindWindow finds none. */
#include <stddef.h>

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	return NULL;
}

int SetForegroundWindow(void *hWnd)
{
	return 0;
}
