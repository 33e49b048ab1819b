/*
 * Four user roles, each pinned to an integer from 0 to 3.
 */
namespace DrateTra.Utility
{
    public enum UserRole
    {
        Planner = 0,
        Collaborator = 1,
        Modeller = 2,
        Analyst = 3
    }
}
