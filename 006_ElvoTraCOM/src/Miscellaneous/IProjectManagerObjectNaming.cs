/*
 * Returns the next ProjectManagerObjectNamingParameter on each call to GetNextParameter.
 */
using ElvoTra.Base;

namespace ElvoTra.COM.Miscellaneous
{
    public interface IProjectManagerObjectNaming
    {
        ProjectManagerObjectNamingParameter GetNextParameter();
    }
}
