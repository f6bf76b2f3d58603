/*
 * Three named visit states, fixed to the values one, two and three.
 */
namespace DrabeRia.Calculator
{
    public enum VisitedState
    {
        Alive = 1,
        Undead = 2,
        Dead = 3
    }
}
