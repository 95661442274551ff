/* Stand-in for the game's native runtime, which is another program and not in this repository.
 * It is compiled and linked with the lifted C into xenowerk.exe. It runs no game: it prints the
 * game folder it got as its argument, the number of lifted functions and every XW_* environment
 * variable it received, so what the launcher hands the game can be read. */
#include <stdio.h>
#include <string.h>

extern const int xw_func_count;
extern char **environ;

int main(int argc, char **argv)
{
    int i;
    printf("xenowerk stand-in\n");
    printf("game folder: %s\n", argc > 1 ? argv[1] : "(none)");
    printf("lifted functions: %d\n", xw_func_count);
    for (i = 0; environ[i]; i++)
        if (strncmp(environ[i], "XW_", 3) == 0) printf("%s\n", environ[i]);
    fflush(stdout);
    return argc > 1 ? 0 : 1;
}
