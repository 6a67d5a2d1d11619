/*
 * Returns a fixed naming parameter set that uses several format commands, with counter 42 and "--"
 * as its delimiter.
 */
namespace ElvoTra.COM.Miscellaneous
{
    public class ProjectManagerObjectNamingDummy : IProjectManagerObjectNaming
    {
        public ProjectManagerObjectNamingParameter GetNextParameter()
        {
            return new ProjectManagerObjectNamingParameter("Dummy Name", 42, "[s][d][p][d][m][d][c3][d][ch][cha[]][d][i]", "--");
        }
    }
}
