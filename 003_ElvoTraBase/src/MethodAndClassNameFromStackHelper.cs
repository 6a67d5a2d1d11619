/*
 * Builds a readable "Namespace.Type.Method(...)" label for the method two frames up the stack. It
 * maps the names of explicit interface implementations, async state machines and marked nested
 * types back toward the source method and type. The public properties of an optional anonymous
 * object appear inside the brackets as name: value pairs. Reflection failures fall back to
 * UnknownType.UnknownMethod().
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base
{
    public class MethodAndClassNameFromStackHelper
    {
        public static string GetMethodAndClassNameStringFromStack(object aAnonymousParameterObjectOrNull = null)
        {
            var methodName = "UnknownMethod";
            var declaringType = "UnknownType";
            string paramsOrMethodBrackets = "()";
            try
            {
                // Frame 0 is this method and frame 1 is the Logger helper that called it, so frame
                // 2 is the user's method; calling from any other depth names the wrong method.
                MethodBase calleeMethod = new StackFrame(2, false).GetMethod();
                Type calleeDeclaringType = calleeMethod?.DeclaringType;
                if ((calleeMethod != null) && (calleeDeclaringType != null))
                {
                    methodName = calleeMethod.Name;
                    methodName = removeExplicitInterfaceNameFromMethodName(methodName);
                    // The async mapping needs the original state-machine type, so the declaring
                    // type is replaced only after it.
                    methodName = getMethodNameFromAsyncMethod(methodName, calleeDeclaringType);
                    calleeDeclaringType = getNestedDeclaringTypeForCompilerGeneratedTypes(calleeDeclaringType);

                    // FullName can be null for some types, hence the fallback; nested types show
                    // with a plus sign, such as ElvoTra.Base.TestClassForLogger+NestedTestClass.
                    declaringType = calleeDeclaringType.FullName ?? "UnknownType";
                    paramsOrMethodBrackets = getParamsOrMethodBrackets(aAnonymousParameterObjectOrNull);
                }
            }
            catch
            {
            }
            // After an exception, the label keeps whatever values were set before the failure.
            return declaringType + "." + methodName + paramsOrMethodBrackets;
        }

        private static string getParamsOrMethodBrackets(object aAnonymousParameterObjectOrNull)
        {
            string paramsOrMethodBrackets = "()";
            var paramsString = GetAnonymousParametersOrNull(aAnonymousParameterObjectOrNull);
            if (paramsString != null)
            {
                paramsOrMethodBrackets = "(" + paramsString + ")";
            }
            return paramsOrMethodBrackets;
        }

        public static string GetAnonymousParametersOrNull(object aAnonymousParameterObjectOrNull)
        {
            if (aAnonymousParameterObjectOrNull == null)
                return null;

            string allParametersString = null;
            // Only public properties are read; with none, the result stays null and the caller
            // shows empty brackets.
            var propertyInfos = aAnonymousParameterObjectOrNull.GetType().GetProperties();
            foreach (var p in propertyInfos)
            {
                var pValue = p.GetValue(aAnonymousParameterObjectOrNull, null);
                string pValueString;
                if (pValue == null)
                {
                    pValueString = "<null>";
                }
                else
                {
                    // Invariant culture keeps the output the same on every thread, so 1.5 prints
                    // as "1.5" and never as "1,5".
                    pValueString = Convert.ToString(pValue, CultureInfo.InvariantCulture);
                }
                string pString = p.Name + ": " + pValueString;
                allParametersString = StringHelper.CombineStrings(", ", allParametersString, pString);
            }
            return allParametersString;
        }

        private static string getMethodNameFromAsyncMethod(string aMethodNameString, Type declaringType)
        {
            // The body of an async method runs in MoveNext of a nested type named like
            // "<Name>suffix". Type names that start with "<>" are skipped.
            if ((aMethodNameString == "MoveNext") && (declaringType.Name.StartsWith("<")) && (!declaringType.Name.StartsWith("<>")))
            {
                aMethodNameString = declaringType.Name;
                int idxOpenAngleBracket = aMethodNameString.IndexOf("<") + 1;
                int idxCloseAngleBracket = aMethodNameString.IndexOf(">");
                // The name between the brackets must not be empty and neither bracket may sit at
                // the very end; otherwise the full type name is kept. For "<TestMethodAsync>d__3"
                // the open index is 1 and the close index is 16, which gives TestMethodAsync.
                if ((idxOpenAngleBracket >= 0) && (idxOpenAngleBracket < aMethodNameString.Length - 1) && (idxCloseAngleBracket >= 0) && (idxCloseAngleBracket < aMethodNameString.Length - 1) && (idxCloseAngleBracket - idxOpenAngleBracket > 0))
                {
                    aMethodNameString = aMethodNameString.Substring(idxOpenAngleBracket, idxCloseAngleBracket - idxOpenAngleBracket);
                }
            }
            return aMethodNameString;
        }

        /// <summary>
        /// Keeps the text after the last dot, so "Interface.TestIt" becomes TestIt, and ".ctor"
        /// becomes ctor. A dot in the last two characters leaves the name as it is.
        /// </summary>
        private static string removeExplicitInterfaceNameFromMethodName(string aMethodNameString)
        {
            int idxDotBeforeMethodName = aMethodNameString.LastIndexOf('.');
            int strLength = aMethodNameString.Length;
            if ((idxDotBeforeMethodName != -1) && (idxDotBeforeMethodName < strLength - 2))
            {
                aMethodNameString = aMethodNameString.Substring(idxDotBeforeMethodName + 1, strLength - idxDotBeforeMethodName - 1);
            }
            return aMethodNameString;
        }

        private static Type getNestedDeclaringTypeForCompilerGeneratedTypes(Type aDeclaringType)
        {
            // Only one level is removed; a marked type nested inside another marked type is still
            // reported as the middle type.
            if (aDeclaringType.GetCustomAttribute<CompilerGeneratedAttribute>() != null && aDeclaringType.DeclaringType != null)
            {
                aDeclaringType = aDeclaringType.DeclaringType;
            }
            return aDeclaringType;
        }
    }
}
