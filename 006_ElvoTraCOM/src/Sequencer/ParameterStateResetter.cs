/*
 * Takes a snapshot of a chosen set of COM parameter values and writes it back later. AddParameter
 * wraps each parameter in a saver that matches its value type. MemorizeStates copies every current
 * value into its saver, and ResetStates writes those copies back. MemorizeStates must run before
 * ResetStates; otherwise each saver writes its field's default (null, 0 or false).
 */
using System.Collections.Generic;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
    public class ParameterStateResetter : IParameterStateResetter
    {
        /// <summary>
        /// Savers are kept in the order they were added, and both store and restore walk them in
        /// that order.
        /// </summary>
        private readonly List<IParameterSaver> parameterList = new List<IParameterSaver>();

        public void AddParameter(ICOMParameter aParameter)
        {
            // The type tests run in sequence and the first match wins. A parameter that implements
            // none of the five interfaces is silently dropped, so it is never stored or restored.
            // Adding the same parameter twice creates two savers, and both write the same snapshot
            // back.
            if (aParameter is ICOMStringParameter stringParameter)
                parameterList.Add(new COMStringParameter(stringParameter));
            else if (aParameter is ICOMFloatParameter floatParameter)
                parameterList.Add(new COMFloatParameter(floatParameter));
            else if (aParameter is ICOMIntParameter intParameter)
                parameterList.Add(new COMIntParameter(intParameter));
            else if (aParameter is ICOMEnumParameter enumParameter)
                parameterList.Add(new COMEnumParameter(enumParameter));
            else if (aParameter is ICOMBoolParameter boolParameter)
                parameterList.Add(new COMBoolParameter(boolParameter));
        }

        /// <summary>
        /// Overwrites any earlier snapshot. A parameter added after this call has no stored value
        /// until MemorizeStates runs again.
        /// </summary>
        public void MemorizeStates()
        {
            foreach (var parameter in parameterList)
                parameter.StoreParameter();
        }

        /// <summary>
        /// Writes back whatever the last MemorizeStates captured. Calling it repeatedly writes the
        /// same snapshot again.
        /// </summary>
        public void ResetStates()
        {
            foreach (var parameter in parameterList)
                parameter.RestoreParameter();
        }

        private class COMStringParameter : IParameterSaver
        {
            private readonly ICOMStringParameter parameter;
            /// <summary>
            /// Holds the snapshot and stays null until StoreParameter runs.
            /// </summary>
            private string value;

            public COMStringParameter(ICOMStringParameter aParameter)
            {
                parameter = aParameter;
            }

            public void StoreParameter()
            {
                value = parameter.GetValue();
            }

            public void RestoreParameter()
            {
                parameter.SetValue(value);
            }
        }

        private class COMFloatParameter : IParameterSaver
        {
            private readonly ICOMFloatParameter parameter;
            private double value;

            public COMFloatParameter(ICOMFloatParameter aParameter)
            {
                parameter = aParameter;
            }

            public void StoreParameter()
            {
                value = parameter.GetValue();
            }

            public void RestoreParameter()
            {
                parameter.SetValue(value);
            }
        }

        private class COMEnumParameter : IParameterSaver
        {
            private readonly ICOMEnumParameter parameter;

            /// <summary>
            /// The enum parameter's value is held as an int, because that is what GetValue returns
            /// and SetValue accepts here.
            /// </summary>
            private int value;

            public COMEnumParameter(ICOMEnumParameter aParameter)
            {
                parameter = aParameter;
            }

            public void StoreParameter()
            {
                value = parameter.GetValue();
            }

            public void RestoreParameter()
            {
                parameter.SetValue(value);
            }
        }

        private class COMIntParameter : IParameterSaver
        {
            private readonly ICOMIntParameter parameter;
            private int value;

            public COMIntParameter(ICOMIntParameter aParameter)
            {
                parameter = aParameter;
            }

            public void StoreParameter()
            {
                value = parameter.GetValue();
            }

            public void RestoreParameter()
            {
                parameter.SetValue(value);
            }
        }

        private class COMBoolParameter : IParameterSaver
        {
            private readonly ICOMBoolParameter parameter;
            private bool value;

            public COMBoolParameter(ICOMBoolParameter aParameter)
            {
                parameter = aParameter;
            }

            public void StoreParameter()
            {
                value = parameter.GetValue();
            }

            public void RestoreParameter()
            {
                parameter.SetValue(value);
            }
        }

        /// <summary>
        /// Gives all the typed savers a common shape, so the list can store and restore them
        /// without knowing each value type.
        /// </summary>
        private interface IParameterSaver
        {
            void StoreParameter();
            void RestoreParameter();
        }
    }
}
