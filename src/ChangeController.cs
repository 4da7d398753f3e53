/// <summary>
/// Holds two player controller references, one named from and one named to, with no behaviour of
/// its own.
/// </summary>
public class ChangeController
{

   public PlayerControllerCustom from;
   public PlayerControllerCustom to;
}
