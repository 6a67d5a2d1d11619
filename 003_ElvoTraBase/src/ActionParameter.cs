using System;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
    /// <summary>
    /// A parameter that is a command: Execute runs the action with the given argument.
    /// </summary>
    [DataContract]
    public class ActionParameter : Parameter
    {
        private readonly Action<object> action;

        public ActionParameter(string aName, Action<object> aAction) : base(aName)
        {
            action = aAction;
        }

        public void Execute(object aArgument)
        {
            action?.Invoke(aArgument);
            doOnParameterChanged();
        }
    }

    [DataContract]
    public class ActionVoidParameter : ActionParameter
    {
        public ActionVoidParameter(string aName, Action aAction) : base(aName, _ => aAction?.Invoke())
        {
        }

        public void Execute() => Execute(null);
    }
}
