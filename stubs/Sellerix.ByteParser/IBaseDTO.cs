// Stand-in for the runtime library: the marker interface by which the generator picks DTOs.
namespace Sellerix.Types.Interfaces
{
    public interface IBaseDTO
    {
    }
}
