/*
 * Two direction values, Left and Top, for the two grid header sides.
 */
namespace DanteLib
{
    public enum _Direction
    {
        Left,
        Top
    }
}
