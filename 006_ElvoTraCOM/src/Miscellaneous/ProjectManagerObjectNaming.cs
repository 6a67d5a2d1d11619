/*
 * Supplies the inputs for object naming from user parameters. Each GetNextParameter call reads the
 * sample name, format text, delimiter and counter, then fires the increment-counter trigger.
 * Dispose releases all five parameters fetched in the constructor.
 */
namespace ElvoTra.COM.Miscellaneous
{
    using System;
    using ElvoTra.COM.Client;

    public class ProjectManagerObjectNaming : IProjectManagerObjectNaming, IDisposable
    {
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly IWITecControlParameters parameters;
        private readonly ICOMTriggerParameter incrementCounterParameter;
        private readonly ICOMStringParameter sampleNameParameter;
        private readonly ICOMIntParameter counterParameter;
        private readonly ICOMStringParameter formatTextParameter;
        private readonly ICOMStringParameter delimiterParameter;

        public ProjectManagerObjectNaming(IWITecControlParameters aParameters, IWITecControlParameterLocker aParameterLocker)
        {
            parameterLocker = aParameterLocker;
            parameters = aParameters;
            sampleNameParameter = parameters.GetStringParameter("UserParameters|Naming|SampleName");
            incrementCounterParameter = parameters.GetTriggerParameter("UserParameters|Naming|IncrementCounter");
            counterParameter = parameters.GetIntParameter("UserParameters|Naming|Counter");
            formatTextParameter = parameters.GetStringParameter("UserParameters|Naming|FormatText");
            delimiterParameter = parameters.GetStringParameter("UserParameters|Naming|Delimiter");
        }

        ProjectManagerObjectNamingParameter IProjectManagerObjectNaming.GetNextParameter()
        {
            var sampleName = sampleNameParameter.GetValue();
            var formatText = formatTextParameter.GetValue();
            var delimiter = delimiterParameter.GetValue();
            // The counter is read before the trigger fires, so the returned counter is the value
            // from before the increment.
            var counter = counterParameter.GetValue();
            // The trigger parameter is locked only around the trigger call; leaving the using
            // block releases it even if ExecuteTrigger throws.
            using (parameterLocker.LockParameter(incrementCounterParameter))
            {
                incrementCounterParameter.ExecuteTrigger();
            }

            return new ProjectManagerObjectNamingParameter(sampleName, counter, formatText, delimiter);
        }
        
        public void Dispose()
        {
            parameters.ReleaseParameter(incrementCounterParameter);
            parameters.ReleaseParameter(sampleNameParameter);
            parameters.ReleaseParameter(counterParameter);
            parameters.ReleaseParameter(formatTextParameter);
            parameters.ReleaseParameter(delimiterParameter);
        }
    }
}
