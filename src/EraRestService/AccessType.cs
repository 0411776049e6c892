/*
 * Lists three access kinds, with at_Unknown first and therefore the default value.
 */
namespace EraRestService
{
    public enum AccessType
    {
        at_Unknown,
        at_User,
        at_Accessor
    }
}
