/*
 * Asynchronous contract for appending the project stored in the named file.
 */
using System.Threading.Tasks;


namespace ElvoTra.COM
{
    public interface IWITecControlProjectManager
    {
        Task AppendProject(string fileName);
    }
}
