/*
 * Pushes its rigidbody toward the nearest spawned player after a start delay, and returns its
 * object to PrefabPool once maxAliveTime has passed. The direction is picked once, or every frame
 * when updateTargetEachFrame is set. It falls back to noTargetDir when no player exists.
 */
using VelveTec;
using UnityEngine;

public class GoTowardsNearestPlayer : MonoBehaviour
{
    [Header("Links")]
    public Rigidbody2D rigid;

    public bool updateTargetEachFrame;

    [Header("Behavior")]
    public float waitBeforeGo = 1.5f;

    public float speed = 5f;

    public float maxAliveTime = 10f;

    public Vector2 noTargetDir = Vector2.down;

    public bool constantMove;

    private bool started;

    private float startIn;

    private float timeSinceAlice;

    private Vector2 trajectory;

    private void OnEnable()
    {
        if (!rigid)
        {
            rigid = GetComponent<Rigidbody2D>();
        }
        started = false;
        startIn = waitBeforeGo;
        timeSinceAlice = 0f;
    }

    private void Update()
    {
        if (!rigid)
        {
            return;
        }
        // The lifetime clock also runs during the start delay.
        timeSinceAlice += Time.deltaTime;
        if (timeSinceAlice > maxAliveTime)
        {
            PrefabPool.Release(base.gameObject, false);
            return;
        }
        if (startIn > 0f)
        {
            startIn -= Time.deltaTime;
            return;
        }
        if (!started || updateTargetEachFrame)
        {
            started = true;
            trajectory = noTargetDir;
            var controllers = PlayerNetSpawner.SpawnedPlayers;
            if (controllers.Count > 0)
            {
                // Without constantMove the vector keeps its full length, so the force grows with
                // distance: a player 4 units away at speed 5 gives a force of 20, and the
                // normalized vector gives 5.
                trajectory = (Vector2)(TordeLinGeometry.GetClosestController(controllers, (Vector2)base.transform.position).GetPosition() - base.transform.position);
                if (constantMove)
                {
                    trajectory = trajectory.normalized;
                }
            }
        }
        rigid.AddForce(trajectory * speed);
    }
}
