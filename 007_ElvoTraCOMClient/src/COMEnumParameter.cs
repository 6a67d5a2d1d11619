/*
 * Wraps one enumerated parameter, whose values are integer indices with names. The constructor
 * binds either a status container or an enum modifier. SetValue checks write access and then
 * checks the index against the server's current list of allowed values before writing.
 * GetAvailableValuesOrNull turns the server's two parallel arrays into index–name pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvoTra.Base;
using BasicUniversalCOMServerLib;

namespace ElvoTra.COM.Client
{
    [ExcludeFromCodeCoverage]
    class COMEnumParameter : COMParameterBase, ICOMEnumParameter
    {
        private readonly IBUCSEnum modifier;
        private readonly IBUCSStatusContainer statusContainer;

        public COMEnumParameter(string aParameterName, IWITecControlCOMClient aCOMClient, ICOMParameterPoller aParameterPoller = null) : base(aCOMClient, aParameterName, aParameterPoller)
        {
            if (IsStatusParameter)
            {
                statusContainer = getStatusContainer();
            }
            else
            {
                modifier = getSubSystemDefaultInterface<IBUCSEnum>();
            }
        }

        public void SetValue(int aEnumIndex)
        {
            throwIfNoWriteAccess();
            throwIfValueNotAvailable(aEnumIndex);
            modifier.SetValueNumeric(aEnumIndex);
        }

        /// <summary>
        /// When the server supplies no value list, validation is skipped. For example, with values
        /// 0 "Off" and 1 "On", SetValue(3) throws with "...value: 3 is not defined. Allowed values
        /// are: 0 (Off), 1 (On)".
        /// </summary>
        private void throwIfValueNotAvailable(int aEnumIndex)
        {
            List<ElvoTraControlEnumValue> values = GetAvailableValuesOrNull();
            if (values == null)
            {
                return;
            }

            bool valueDoesntExist = !values.Any(x => x.Index == aEnumIndex);
            if (valueDoesntExist)
            {
                string availableValues = String.Join(", ", values.Select(x => String.Format("{0} ({1})", x.Index, x.Name)).ToArray());
                throw new COMParameterOutOfRangeException(ParameterName + ", value: " + aEnumIndex + " is not defined. Allowed values are: " + availableValues);
            }
        }

        public int GetValue()
        {
            if(statusContainer != null)
            {
                statusContainer.Update();
                statusContainer.GetSingleValueAsInt(out var val);
                return val;
            }

            String currentValue = null;
            // The modifier returns the numeric index, and the current value's text in the out
            // argument is discarded.
            return modifier.GetValue(out currentValue);
        }

        public List<ElvoTraControlEnumValue> GetAvailableValuesOrNull()
        {
            // void pointers
            Object indiceObject, descriptionObject;
            modifier.GetAvailableValues(out indiceObject, out descriptionObject);

            var indice = (int[])indiceObject;
            var description = (string[])descriptionObject;

            // Returns null when either array is missing, which SetValue reads as meaning no
            // validation is possible.
            if (indice == null || description == null)
            {
                return null;
            }

            var valueList = new List<ElvoTraControlEnumValue>();
            // Pairs the two arrays by position. The loop runs over the length of indice, so
            // description must have at least as many entries or the indexer throws.
            for (int index = 0; index < indice.Length; index++)
            {
                valueList.Add(new ElvoTraControlEnumValue(indice[index], description[index]));
            }
            return valueList;
        }

        #region IDisposable
        public void Dispose()
        {
            if (modifier != null)
            {
                releaseSubSystem(modifier);
            }
            if (statusContainer != null)
            {
                releaseSubSystem(statusContainer);
            }
        }
        #endregion
    }
}
