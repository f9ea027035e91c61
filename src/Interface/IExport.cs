/*
 * Contract for any type offering one parameterless, result-free export operation.
 */
namespace ZalneNex.Interface
{
    public interface IExport
    {
        void Export();
    }
}
