using MisaZo.Extensions;

namespace MisaZo.Interfaces;

public interface IActiveStatus
{
    bool Active { get; set; }
}
