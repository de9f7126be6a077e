/*
 * Lists launcher stages, from launcher checks through app install, update and running.
 */
namespace pelreNo
{
    enum LauncherState
    {
        Null,
        LauncherCheck,
        LauncherUpdate,
        AppCheck,
        AppReady,
        Install,
        Update,
        Running,
        Updating,
    }
}
