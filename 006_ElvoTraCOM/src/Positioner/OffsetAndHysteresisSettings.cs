/*
 * Holds hysteresis and offset settings for XY positioning with their defaults: hysteresis on at X
 * -30 and Y 30, and offset off at zero. Only the class and the three hysteresis fields carry
 * ElvoTraSave identifiers; the offset fields have none.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.COM.Positioner
{
    [ElvoTraSave("A558C321-6C45-4A32-9E37-9C2F08FE121F", Version = 2u)]
    public class OffsetAndHysteresisSettings
    {
        [ElvoTraSave("9D3309DD-E29D-437C-803C-92F774F39388")]
        public bool UseHysteresis;

        [ElvoTraSave("035F80D8-86AA-4597-8F6A-57A9A4CA61CA")]
        public double XHysteresis;
        [ElvoTraSave("3B6B84A8-FA57-4A1D-9539-E52658EF76D9")]
        public double YHysteresis;

        public bool UseOffset;
        public double XOffset;
        public double YOffset;

        public OffsetAndHysteresisSettings()
        {
            XHysteresis = -30;
            YHysteresis = 30;
            UseHysteresis = true;
            XOffset = 0;
            YOffset = 0;
            UseOffset = false;
        }
    }
}
