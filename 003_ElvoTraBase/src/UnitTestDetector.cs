/*
 * Reports whether the current thread's call stack passes through a class marked with the MSTest
 * TestClassAttribute. It searches the frames from the innermost outward and stops at the first
 * match.
 */
using System.Diagnostics;
using System.Linq;

namespace ElvoTra.Base {
    public static class UnitTestDetector
    {
        public static bool IsUnitTestActive()
        {
            string aTestClassAttributeName = "Microsoft.VisualStudio.TestTools.UnitTesting.TestClassAttribute";

            var lStackTrace = new StackTrace();
            foreach (var lStackFrame in lStackTrace.GetFrames())
            {
                var lDeclaringType = lStackFrame.GetMethod()?.DeclaringType;
                if (lDeclaringType == null)
                    continue;

                // Attributes the declaring type inherits are ignored. An attribute class derived
                // directly from TestClassAttribute is still accepted through the one-level base
                // type check below.
                if (lDeclaringType.GetCustomAttributes(false).Any(x =>
                {
                    var xType = x.GetType();

                    bool lIsTestAssembly = (xType.FullName == aTestClassAttributeName);
                    if (!lIsTestAssembly)
                    {
                        var lBaseType = xType.BaseType;
                        if (lBaseType != null)
                        {
                            lIsTestAssembly = (lBaseType.FullName == aTestClassAttributeName);
                        }
                    }

                    return lIsTestAssembly;
                }))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
