/*
 * Lists the scopes a custom analytics variable can have.
 */
namespace BrataLio.Xbox.ServiceAccess.Analytics {
    public enum CustomVariableScope
    {
        None,
        Visitor,
        Session,
        Hit }
}
