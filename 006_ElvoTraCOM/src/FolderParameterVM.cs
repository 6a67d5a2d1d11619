/*
 * Groups parameter view models under a name in the tree; it has no COM parameter of its own.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class FolderParameterVM : ParameterVMBase
    {
        public List<ParameterVMBase> ParameterList { get; set; } = new List<ParameterVMBase>();

        public FolderParameterVM(IWITecControlParameterLocker aLocker) : base(aLocker, null)
        {
        }

        public void Add(ParameterVMBase aParameter)
        {
            ParameterList.Add(aParameter);
            // Swapping in a copy gives the property a new list reference before the change is
            // announced.
            ParameterList = ParameterList.ToList();
            Changed("ParameterList");
        }
    }
}
