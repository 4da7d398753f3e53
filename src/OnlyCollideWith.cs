using UnityEngine;

/// <summary>
/// Add this to a collider (trigger or solid) to make it only collide with some layers (and maybe tags)
/// </summary>
public class OnlyCollideWith : MonoBehaviour
{
  public Collider2D myCol;
  public LayerMask onlyAccepted;
  public bool onlyTag;
  public string tagToCheck;


  private void OnTriggerEnter2D(Collider2D collision)
  {
    // Layer test: bit n of the mask stands for layer n. For example, layer 8 checks bit value 256.
    if (((1 << collision.gameObject.layer) & this.onlyAccepted) == 0
      || (this.onlyTag && !collision.CompareTag(this.tagToCheck)))
    {
      // Only the first contact is seen; after this the pair never collides or triggers again.
      Physics2D.IgnoreCollision(collision, this.myCol, true);
    }
  }

  private void OnCollisionEnter2D(Collision2D collision)
  {
    if (((1 << collision.gameObject.layer) & this.onlyAccepted) == 0
      || (this.onlyTag && !collision.gameObject.CompareTag(this.tagToCheck)))
    {
      Physics2D.IgnoreCollision(collision.collider, this.myCol, true);
    }
  }

}
