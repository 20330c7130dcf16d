/*
 * Animates another player's avatar from network actions. RPG_Move snaps the avatar to the server's
 * position, then Move either hops by the rounded offset when that tile is walkable or plays an
 * attack facing it. Update advances the running action's timer each frame and returns to Idle once
 * elapsed time reaches the action's duration. A new RPG_Move resets to Idle and starts over,
 * cutting short any action still running.
 */
using UnityEngine;

public class NetworkController : MonoBehaviour
{
    /// <summary>
    /// Animator parameter IDs are hashed once and shared by all instances, so no string is hashed
    /// on each call.
    /// </summary>
    private static readonly int JumpSpeedMultiplierHash = Animator.StringToHash("Jump Speed Multiplier");
    private static readonly int JumpTriggerHash = Animator.StringToHash("Jump");

    private static readonly int AttackSpeedMultiplierHash = Animator.StringToHash("Attack Speed Multiplier");
    private static readonly int AttackSideTriggerHash = Animator.StringToHash("Attack Side");
    private static readonly int AttackTopTriggerHash = Animator.StringToHash("Attack Top");
    private static readonly int AttackDownTriggerHash = Animator.StringToHash("Attack Down");
    private Animator anim;

    private float attackDuration;
    private Vector2 attackPosition;

    private PlayerState currentState = PlayerState.Idle;

    private float currentSpeed;

    [Header("References")] public ParticleSystem fallEffect;

    private float moveSpeed;
    private float actionRecover;

    private Vector2 startPosition, targetPosition;
    private SpriteRenderer spriteRenderer;
    private float timeToJump;
    private float attackSpeed;

    private void Start()
    {
        anim = GetComponent<Animator>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        switch (currentState)
        {
            case PlayerState.Jumping:
                JumpTowardsTarget();
                break;

            case PlayerState.Attacking:
                PerformAttack();
                break;

            case PlayerState.Idle:
                break;

            case PlayerState.Moving:
                break;
        }
    }

    public void RPG_Move(Vector2 position, Vector2 movePosition, float _moveSpeed, float _attackSpeed)
    {
        transform.position = position;

        moveSpeed = _moveSpeed;
        attackSpeed = _attackSpeed;
        currentState = PlayerState.Idle;

        // Each axis is rounded separately, e.g. (0.6, -0.4) becomes (1, 0).
        Move(Mathf.RoundToInt(movePosition.x), Mathf.RoundToInt(movePosition.y));
    }

    private void Move(int moveX, int moveY)
    {
        // Only horizontal movement changes facing; a purely vertical move keeps the previous flip.
        spriteRenderer.flipX = moveX switch 
        {
            > 0 => false,
            < 0 => true,
            _ => spriteRenderer.flipX
        };

        if (WorldManager.IsWalkable(transform.position + new Vector3(moveX, moveY)))
            Jump(moveX, moveY);
        else
            Attack(moveX, moveY);
    }

    // Initie un saut vers une position cible
    private void Jump(int moveX, int moveY)
    {
        currentSpeed = GetSpeed();
        // currentSpeed is a duration in seconds, so the animator speed is its inverse: 0.5 s gives
        // a multiplier of 2.
        anim.SetFloat(JumpSpeedMultiplierHash, 1 / currentSpeed);
        anim.SetTrigger(JumpTriggerHash);

        startPosition = transform.position;
        targetPosition = startPosition + new Vector2(moveX, moveY);

        timeToJump = 0f;
        currentState = PlayerState.Jumping;
    }

    // Exécute un saut vers la position cible
    private void JumpTowardsTarget()
    {
        timeToJump += Time.deltaTime;
        var progress = timeToJump / currentSpeed;

        // Vector2.Lerp clamps progress to 1, so the frame that ends the jump lands exactly on
        // targetPosition.
        transform.position = Vector2.Lerp(startPosition, targetPosition, progress);

        if (progress >= 1f) currentState = PlayerState.Idle;
    }

    // Initie une attaque en fonction de la direction
    private void Attack(int moveX, int moveY)
    {
        // Attack duration is attackSpeed as received, with no terrain scaling.
        currentSpeed = attackSpeed;

        anim.SetFloat(AttackSpeedMultiplierHash, 1 / currentSpeed);
        // Vertical direction wins: (1, 1) fires Attack Top, while (-1, 0) fires Attack Side.
        anim.SetTrigger(moveY > 0 ? AttackTopTriggerHash :
            moveY < 0 ? AttackDownTriggerHash : AttackSideTriggerHash);

        attackDuration = 0f;
        currentState = PlayerState.Attacking;
        attackPosition = transform.position + new Vector3(moveX, moveY);
    }

    // Exécute l'attaque
    private void PerformAttack()
    {
        attackDuration += Time.deltaTime;
        var progress = attackDuration / currentSpeed;
        if (progress >= 1f) currentState = PlayerState.Idle;
    }

    // Récupère la vitesse du saut en fonction du terrain
    private float GetSpeed()
    {
        var speedMult = WorldManager.GetTileSettings(transform.position).speedMultiplier;
        // The tile under the start position scales the duration: moveSpeed 0.3 on a tile with
        // multiplier 0.5 gives 0.3 * 2 = 0.6 s.
        return moveSpeed * (1 / speedMult);
    }

    public void PlayFallEffect()
    {
        fallEffect.Play();
    }
}
