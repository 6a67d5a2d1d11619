/*
 * Checks that DelegateToMainThreadHelper keeps dispatching after a queued action throws. The
 * exception surfaces from the dummy dispatcher's ExecuteInvokeAction, and a later action is still
 * run, with ExecuteInvokeAction returning true.
 */
using System;
using ElvoTra.Base.Threading;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class DelegateToMainThreadHelperTests
    {
        [Fact]
        public void AfterAnActionThrows_LaterActionsAreStillDispatched()
        {
            var dispatcher = new DummyMainThreadDispatcher();
            var helper = new DelegateToMainThreadHelper(dispatcher);

            helper.CallInMainThreadAsync("a", () => throw new InvalidOperationException());
            Assert.Throws<InvalidOperationException>(() => dispatcher.ExecuteInvokeAction());

            bool ran = false;
            helper.CallInMainThreadAsync("b", () => ran = true);
            Assert.True(dispatcher.ExecuteInvokeAction());
            Assert.True(ran);
        }
    }
}
