/*
 * Contract shared by client and server: Say sends a message remotely, plus a delegate for a string
 * callback.
 */
namespace ICommon
{
    public delegate void OnChangeHander(string msg);

    public interface IShare
    {
        void Say(string msg);
    }
}
