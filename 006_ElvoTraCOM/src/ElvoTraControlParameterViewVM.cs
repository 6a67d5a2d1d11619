/*
 * Builds a browsable tree of every parameter the control program reports and refreshes their
 * values on demand. Initilaize fetches all parameter descriptions. For each one, it walks or
 * creates folders named by the segments of the pipe-separated name and adds a typed parameter view
 * model as the leaf. The update-all command initializes on first use and then walks the tree depth
 * first, asking each leaf to re-read its value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class ElvoTraControlParameterViewVM : VMBase
    {
        private readonly IWITecControlParameters parameters;
        private readonly IWITecControlParameterLocker locker;
        private ICommand updateAllCommand;

        public ElvoTraControlParameterViewVM(IWITecControlParameters aParameters,
            IWITecControlParameterLocker aLocker)
        {
            parameters = aParameters;
            locker = aLocker;
            ParameterTree = new FolderParameterVM(locker) {Name = "Root"};
            ParameterList = new List<string>();
        }

        /// <summary>
        /// Set only after every description has been turned into a view model, so a failed
        /// Initilaize leaves it false.
        /// </summary>
        private bool isInitialized;

        public async Task Initilaize()
        {
            var allAvailableParameters =
                await parameters.GetAllParameterDescriptions(CancellationToken.None);
            foreach (var p in allAvailableParameters)
            {
                createParameterVM(p);
            }

            isInitialized = true;
        }

        private void createParameterVM(ElvoTraControlParameterDescription parameter)
        {
            string parameterName = parameter.ParameterName;
            ElvoTraParameterType type = parameter.ParameterType;

            // For example, A|B|C gives folders A and B under the root and a leaf named C; a name
            // without a pipe goes straight into the root.
            string[] singleParams = parameterName.Split('|');
            FolderParameterVM folder = ParameterTree;
            for (int i = 0; i < singleParams.Length - 1; i++)
            {
                // Reuses an existing child folder with the same name, so parameters sharing a
                // prefix share folders. Only folders are searched, not leaves.
                var matchingFolder = folder.ParameterList
                    .Where(x => x is FolderParameterVM)
                    .Select(x => x as FolderParameterVM)
                    .SingleOrNull(x => x.Name == singleParams[i]);
                if (matchingFolder == null)
                {
                    matchingFolder = new FolderParameterVM(locker) {Name = singleParams[i]};
                    folder.Add(matchingFolder);
                }

                folder = matchingFolder;
            }

            var p = createParameterVMByType(type, parameterName);

            // Types without a case in createParameterVMByType give null. Folders already created
            // for that name stay in the tree.
            if (p == null)
            {
                throw new ParameterTypeUnknownException(type);
            }

            p.Name = singleParams.Last();
            p.Description = "empty";

            p.IsReadOnly = !parameter.WriteAccess;

            // Enum view models load their allowed values here, so that later reads can select the
            // matching entry.
            var enumPar = p as EnumParameterVM;
            enumPar?.Initialize();

            folder.Add(p);
        }

        /// <summary>
        /// Maps each known type to its view model and fetches the matching typed COM parameter by
        /// its full name.
        /// </summary>
        private ParameterVMBase createParameterVMByType(ElvoTraParameterType aType, string parameterName)
        {
            ParameterVMBase p = null;
            if (aType == ElvoTraParameterType.Int)
            {
                p = new IntParameterVM(parameters.GetIntParameter(parameterName), locker);
            }
            else if (aType == ElvoTraParameterType.Enum)
            {
                p = new EnumParameterVM(parameters.GetEnumParameter(parameterName), locker);
            }
            else if (aType == ElvoTraParameterType.String)
            {
                p = new StringParameterVM(parameters.GetStringParameter(parameterName), locker);
            }
            else if (aType == ElvoTraParameterType.Bool)
            {
                p = new BoolParameterVM(parameters.GetBoolParameter(parameterName), locker);
            }
            else if (aType == ElvoTraParameterType.Float)
            {
                p = new DoubleParameterVM(parameters.GetFloatParameter(parameterName), locker);
            }
            else if (aType == ElvoTraParameterType.Trigger)
            {
                p = new TriggerParameterVM(parameters.GetTriggerParameter(parameterName), locker);
            }

            return p;
        }

        public List<string> ParameterList { get; private set; }

        public FolderParameterVM ParameterTree { get; private set; }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand UpdateAllCommand
        {
            get
            {
                if (updateAllCommand == null)
                {
                    updateAllCommand = new ActionCommand(() =>
                        {
                            callUpdateAll();
                        }
                    );
                }

                return updateAllCommand;
            }
        }

        /// <summary>
        /// Initialization goes through ProgressHelper.Show before the update task is started.
        /// </summary>
        private void callUpdateAll()
        {
            if (!isInitialized)
            {
                ProgressHelper.Show("Initialize", Initilaize);
            }

            ProgressHelper.ShowRunTask("Update all Parameters",
                () => { callUpdateRecursive(ParameterTree); });
        }

        /// <summary>
        /// Folders are recursed into instead of updated, and null entries are skipped by the
        /// null-conditional call.
        /// </summary>
        private void callUpdateRecursive(FolderParameterVM folder)
        {
            foreach (var c in folder.ParameterList)
            {
                var subfolder = c as FolderParameterVM;
                if (subfolder != null)
                {
                    callUpdateRecursive(subfolder);
                }
                else
                {
                    c?.onUpdate();
                }
            }
        }
    }
}
