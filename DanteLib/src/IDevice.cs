/*
 * Contract for a device that exposes a read-only name.
 */
namespace DanteLib
{
    public interface IDevice
    {
        string Name { get; }

    }
}
