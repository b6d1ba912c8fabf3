/* Stand-in for clrdump.dll (a Windows crash-dump writer named in a [DllImport] in RenreVia's Program.cs).
 * No dump is written here: every call answers failure (0), and no exception filter is installed.
 * Built into bin/ as libclrdump.so; RenreVia.exe.config maps clrdump.dll to it for Mono. */

int CreateDump(int processId, const void *fileName, int dumpType, int excThreadId, void *extPtrs)
{
    (void)processId; (void)fileName; (void)dumpType; (void)excThreadId; (void)extPtrs;
    return 0;
}

int RegisterFilter(const void *fileName, int dumpType)
{
    (void)fileName; (void)dumpType;
    return 0;
}

int UnregisterFilter(void)
{
    return 0;
}

int SetFilterOptions(int options)
{
    (void)options;
    return 0;
}
