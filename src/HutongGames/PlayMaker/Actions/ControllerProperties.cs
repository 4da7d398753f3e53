/*
 * Fixes the property-list action base to Custom2DController components for its subclasses.
 */
namespace HutongGames.PlayMaker.Actions
{
    public abstract class ControllerProperties : ListProperties<Custom2DController>
    {

    }
}
