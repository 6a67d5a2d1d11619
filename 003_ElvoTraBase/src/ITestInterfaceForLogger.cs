/*
 * Declares a single parameterless method, TestIt.
 */
namespace ElvoTra.Base
{
    public interface ITestInterfaceForLogger
    {
        void TestIt();
    }
}
