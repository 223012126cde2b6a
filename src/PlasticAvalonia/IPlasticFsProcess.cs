/*
 * Reports whether the process is currently running.
 */
namespace PlasticAvalonia
{
    public interface IPlasticFsProcess
    {
        bool IsRunning();
    }
}
