/*
 * Appends a file to the control program's current project. It writes the file name into a single
 * string parameter while holding a lock on that parameter.
 */
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class ElvoTraControlProjectManager : IWITecControlProjectManager
    {
        private readonly IWITecControlParameters parameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly ICOMStringParameter appendToProject;

        public ElvoTraControlProjectManager(IWITecControlParameters aParameters,
            IWITecControlParameterLocker aParameterLocker)
        {
            parameters = aParameters;
            parameterLocker = aParameterLocker;
            appendToProject = parameters.GetStringParameter("ApplicationControl|FileNameToAppendToProject");
        }

        /// <summary>
        /// The lock stays held until the thread pool write finishes, because the await sits inside
        /// the using block.
        /// </summary>
        async Task IWITecControlProjectManager.AppendProject(string fileName)
        {
            using (parameterLocker.LockParameter(appendToProject))
            {
                await Task.Run(() => { appendToProject.SetValue(fileName); });
            }
        }
    }
}
