/*
 * Declares the GamesList class in the program's namespace, with no members.
 */
namespace Teacher_On_Demand
{
    class GamesList
    {
    }
}
