/*
 * Binds an integer COM parameter to the range view model. The value and range are read directly,
 * and writes run on a thread pool task.
 */
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class IntParameterVM : RangeParameterVM<int>
    {
        private readonly ICOMIntParameter intParameter;

        public IntParameterVM(ICOMIntParameter aParameters, IWITecControlParameterLocker aLocker) : base(aLocker,
            aParameters)
        {
            intParameter = aParameters;
        }

        protected override int getValue()
        {
            return intParameter.GetValue();
        }

        protected override Task setValue(int value)
        {
            // Returning the task lets the base class await the write and catch its failure.
            return Task.Run(() => { intParameter.SetValue(value); });
        }

        protected override (int,int ) getRange()
        {
            return intParameter.GetRange();
        }
    }
}
