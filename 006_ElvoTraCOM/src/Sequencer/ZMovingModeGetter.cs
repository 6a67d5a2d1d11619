/*
 * Reads the scan table's Z moving mode from a control parameter and can check that it stays
 * unchanged during a sequence. Init records the current mode, and GetModeThrowIfChanged compares a
 * fresh read against that record. Init must run first; otherwise the comparison uses the enum's
 * default value.
 */
using System;
using ElvoTra.COM.Client;
using ElvoTra.COM.ScanTable;

namespace ElvoTra.COM.Sequencer
{
    public class ZMovingModeGetter : IZMovingModeGetter
    {
        private readonly IWITecControlParameters parameters;
        private ElvoTraControlScanTableMovingMode mode;

        public ZMovingModeGetter(IWITecControlParameters aParameters)
        {
            parameters = aParameters;
        }

        public void Init()
        {
            mode = getMode(parameters);
        }

        public ElvoTraControlScanTableMovingMode GetModeThrowIfChanged()
        {
            // A fresh read that differs from the value stored by Init aborts with a plain
            // Exception carrying this message.
            if (getMode(parameters) != mode)
                throw new Exception("Sequence execution cancelled.\nDuring a sequence execution a change in Z Moving Mode is not allowed");
            return mode;
        }

        public ElvoTraControlScanTableMovingMode GetMode()
        {
            return getMode(parameters);
        }

        private static ElvoTraControlScanTableMovingMode getMode(IWITecControlParameters aParameters)
        {
            var retVal = ElvoTraControlScanTableMovingMode.NoZMovement;

            // Any failure while reading the parameter is swallowed, and NoZMovement is returned,
            // so a failed read looks the same as no Z movement.
            try
            {
                retVal = (ElvoTraControlScanTableMovingMode)aParameters.GetEnumParameter("UserParameters|ScanTable|MovingMode").GetValue();
            }
            catch
            {

            }

            return retVal;
        }
    }
}
