/*
 * Contract for types that can return an independent deep copy of themselves.
 */
namespace TelvoZo
{
    public interface IPrototype<T>
    {
        T CreateDeepCopy();
    }
}
