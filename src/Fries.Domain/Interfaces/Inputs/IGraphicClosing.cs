using LightningFront.CommonV2.Communication.Interfaces.Inputs;

namespace Fries.Domain.Interfaces.Inputs
{
    /// <summary>
    /// Экран закрывается: агент останавливается
    /// </summary>
    public interface IGraphicClosing : IInput
    {
    }
}
