/*
 * Top-level tabbed view-model holding a database manager VM and a navigation VM, each created with
 * the object and replaceable through its setter.
 */
namespace ElvoTra.TrueMatch
{
    public class TrueMatchTabbedVM : ElvoTra.Base.VMBase
    {
        public TrueMatchTabbedVM()
        {
        }
        
        public ElvoTra.TrueMatch.DatabaseManagerVM DatabaseManagerVM
        {
            get;
            set;
        } = new DatabaseManagerVM();
        
        public ElvoTra.Base.NavigationVM Navigation
        {
            get;
            set;
        } = new ElvoTra.Base.NavigationVM();
    }
}
