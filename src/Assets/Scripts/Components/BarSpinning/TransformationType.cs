/*
 * Tells whether a transformation applies before or after a spin.
 */
namespace Assets.Scripts.Components.BarSpinning
{
    public enum TransformationType
    {
        BeforeSpin,
        AfterSpin
    }
}
