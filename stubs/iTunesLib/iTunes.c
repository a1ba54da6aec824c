/* Stand-in for the iTunes program's process: the iTunesLib stand-in starts it so that a process named
   "iTunes" runs while the player is open. It does nothing else and ends with its parent or on Quit. */
#include <unistd.h>

int main(void)
{
    pid_t parent = getppid();
    while (getppid() == parent)
        sleep(1);
    return 0;
}
