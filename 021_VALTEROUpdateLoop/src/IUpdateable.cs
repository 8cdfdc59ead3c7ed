/*
 * Interfaces an object implements to receive a per-frame or fixed-step callback.
 */
namespace VALTERO.UpdateLoop
{
    public interface IVariableFrameUpdateable
    {
        void VariableFrameUpdate();
    }

    public interface IFixedFrameUpdateable
    {
        void FixedFrameUpdate();
    }
}
