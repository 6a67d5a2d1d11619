/*
 * Tests how Logger.LogWithCall labels calls from each kind of method that the stack helper maps: a
 * plain method, a call with an anonymous parameter object, an explicit interface implementation,
 * methods of nested classes, lambdas and async void methods. TestClassMethod and
 * NestedNestedTestMethod make these calls in order, and the resulting entries show whether each
 * one names its source method and declaring type.
 */
using System;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
    public class TestClassForLogger : ITestInterfaceForLogger
    {
        public NestedTestClass nestedTestClass = new NestedTestClass();

        public void TestClassMethod()
        {
            TestMethodWithParams(5, "Hallo");
            Logger.LogWithCall("My Logic");
            nestedTestClass.NestedTestClassMethod();
            ((ITestInterfaceForLogger)this).TestIt();
            // The lambda only calls a named method, so the entry names TestClassMethodFromLambda.
            new Action(() => TestClassMethodFromLambda()).Invoke();

            // The call is not awaited; everything before the first await runs before this returns,
            // so its entry comes in order.
            TestMethodAsync();
        }

        public void TestMethodWithParams(int aNumber, string aString)
        {
            Logger.LogWithCall(new { aNumber, aString });
        }

        public async void TestMethodAsync()
        {
            // This call runs inside the state machine's MoveNext, which the stack helper maps back
            // to TestMethodAsync.
            Logger.LogWithCall();
            await Task.Delay(0);
        }

        private void TestClassMethodFromLambda()
        {
            Logger.LogWithCall();
        }

        void ITestInterfaceForLogger.TestIt()
        {
            // The method's name includes the interface, and the helper strips it so that only
            // TestIt is logged.
            Logger.LogWithCall();
        }

        public class NestedTestClass
        {
            public NestedNestedTestClass nestedNestedTestClass = new NestedNestedTestClass();

            public void NestedTestClassMethod()
            {
                // The declaring type appears as TestClassForLogger+NestedTestClass.
                Logger.LogWithCall();
                nestedNestedTestClass.NestedNestedTestMethod();
            }

            public class NestedNestedTestClass
            {
                public void NestedNestedTestMethod()
                {
                    Logger.LogWithCall();
                    var someLambda = new Action(() =>
                    {
                        Logger.LogWithCall();
                    });

                    NestedNestedTestMethodAsync();
                    someLambda();
                }

                public async void NestedNestedTestMethodAsync()
                {
                    Logger.LogWithCall();
                    var someLambdaInAsync = new Action(() =>
                    {
                        Logger.LogWithCall();
                    });
                    await Task.Delay(0);
                    // The lambda runs after the await, so this covers a lambda created inside an
                    // async method.
                    someLambdaInAsync();
                }
            }
        }
    }
}
