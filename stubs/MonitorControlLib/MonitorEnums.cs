// Stand-in for the SDK of the product's background monitor, a host program that is not part of
// this project: the vocabulary its plug-ins use.
namespace Monitor_daNetLib4
{
    public class MonitorEnums
    {
        public enum Plugins
        {
            AC_TUNEUP,
            ACCSupportMonitor
        }

        public enum MonitorObjectNames
        {
            MDeleteJunkFiles,
            MDiskDefrag,
            MStartApp,
            MCleanDisk
        }

        public enum MonitorStatus
        {
            ENABLE,
            DISABLE,
            INITIAL_SELECTED,
            FINISHED
        }

        public enum RegistryValueType
        {
            STRING,
            INT,
            DWORD
        }

        public enum MonitorCondition
        {
            MIN_RUNNING_HOURS,
            USER_INPUT_TRIGGER
        }

        public enum SystemLoadingStatus
        {
            Normal,
            Sleeping,
            EXTREME_LOADING
        }
    }
}
