/*
 * Visual states of a reel bar: default, rotating or sticky.
 */
namespace Assets.Scripts.Components.BarSpinning
{
    public enum BarVisualState
    {
        Default = 0,
        Rotating = 1,
        Sticky = 2
    }
}
