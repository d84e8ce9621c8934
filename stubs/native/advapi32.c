/* Stand-in for the Windows service manager's advapi32.dll call SetServiceStatus,
 * which Mono lacks: TKLogService P/Invokes it when it starts, pauses and stops.
 * Under mono-service there is no service manager to tell, so it reports success. */
int SetServiceStatus(void *handle, void *serviceStatus)
{
    (void)handle;
    (void)serviceStatus;
    return 1;
}
