// Remplaçant de Nabu.Data (aucun registre ne le sert) : entité stockée.
namespace Nabu.Data.Models
{
    public interface IEntity
    {
        string Id { get; }
    }
}
