/*
 * Setting of a user right: allow, deny or inherited.
 */
namespace ElvoTra.Base.UserManagement
{
    public enum RightMode
    {
        Allow,
        Deny,
        Inherited
    }
}
