/*
 * Stand-in for the Windows sound device (winmm.dll), for running Tag under Mono where
 * there is no winmm.dll. It holds only what Tag.Game.Sound calls: PlaySound. Nothing is
 * played; the call answers whether the file could be played, so a missing or broken file
 * still gives the game's own error box.
 */
#include <stdio.h>
#include <string.h>

/* Returns 1 when the file at path opens and begins as a RIFF/WAVE file, else 0. */
int PlaySound(const char *path, void *module, int flags)
{
    char header[12];
    FILE *file = fopen(path, "rb");
    size_t read = 0;

    if (file == NULL)
    {
        return 0;
    }
    read = fread(header, 1, sizeof(header), file);
    fclose(file);
    return read == sizeof(header) && memcmp(header, "RIFF", 4) == 0 && memcmp(header + 8, "WAVE", 4) == 0;
}
