/*
 * Defines the contract pages implement to check for, prepare, run, pause and resume work, plus
 * item kinds.
 */
namespace InstHostWpf.Forms
{
    public interface IPage
    {
        bool IsWorkNeeded();
        void DoWork();
        void Prepare(object param = null);
        void Pause();
        void Continue();
    }

    public enum ItemType
    {
        Install,
        Update,
        License
    }
}
