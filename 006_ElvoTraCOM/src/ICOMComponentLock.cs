/*
 * Contract for taking and releasing a component lock; Lock reports its outcome as a bool.
 */
namespace ElvoTra.COM
{
    public interface ICOMComponentLock
    {
        bool Lock();
        void Unlock();
    }
}
