/* Stand-in for the Windows winmm.dll, built as libwinmm.so for Mono.
   Keeps one device volume: low word left, high word right; full at the start. */
static unsigned int volume = 0xFFFFFFFF;

int waveOutGetVolume(void *hwo, unsigned int *dwVolume)
{
    *dwVolume = volume;
    return 0;
}

int waveOutSetVolume(void *hwo, unsigned int dwVolume)
{
    volume = dwVolume;
    return 0;
}
