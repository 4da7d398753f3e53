/// <summary>
/// Something that takes the force of an IForce2DEmitter it is inside.
/// </summary>
public interface IForce2DReceiver
{
    void AddForce2D(IForce2DEmitter emitter);
}
