/*
 * Moves the player one grid cell per key press, or attacks that cell instead when it is not
 * walkable. Update runs a state machine: Jumping and Attacking advance their timers, then return
 * to Idle and restart actionCooldown from actionRecover. Only an expired cooldown lets
 * HandleMovementInput act. Each jump is sent through UDPClient before it starts. ApplyDamages hits
 * the prop on the cell stored by the last Attack.
 */
using System.Globalization;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] public float moveSpeed;
    [SerializeField] public float attackSpeed;
    [SerializeField] public float actionRecover;
// Déclaration des hashes pour les paramètres de l'Animator
    private static readonly int JumpSpeedMultiplierHash = Animator.StringToHash("Jump Speed Multiplier");
    private static readonly int JumpTriggerHash = Animator.StringToHash("Jump");
    private static readonly int AttackSpeedMultiplierHash = Animator.StringToHash("Attack Speed Multiplier");
    private static readonly int AttackSideTriggerHash = Animator.StringToHash("Attack Side");
    private static readonly int AttackTopTriggerHash = Animator.StringToHash("Attack Top");
    private static readonly int AttackDownTriggerHash = Animator.StringToHash("Attack Down");
    private PlayerState currentState = PlayerState.Idle;
    private Vector2 startPosition;
    private Vector2 targetPosition;
    private float timeToJump;
    private float currentSpeed;
    private float actionCooldown;
    private float attackDuration;
    private Vector2 attackPosition;

    [Header("References")]
    [SerializeField] public ParticleSystem fallEffect;
    private Animator anim;
    private SpriteRenderer spriteRenderer;

    void Start()
    {
        anim = GetComponent<Animator>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        CameraFollow.Instance.Setup(transform);
    }

    void Update()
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
            case PlayerState.Moving:
                if (actionCooldown <= 0)
                {
                    HandleMovementInput();
                }
                break;
        }

        actionCooldown -= Time.deltaTime;
    }

    void HandleMovementInput()
    {
        //Récupérer le mouvement
        if (Input.GetKey("a")) Move(-1, 0);
        // Keys are tested in the order a, w, d, s. Once one starts a jump or attack, the state
        // change makes later Move calls return, so only the first held key acts.
        if (Input.GetKey("w")) Move(0, 1);
        if (Input.GetKey("d")) Move(1, 0);
        if (Input.GetKey("s")) Move(0, -1);
    }

    void SendJumpAction(Vector2Int movePosition)
    {
        (int x, int y) = Utilities.WorldPosToGrid(transform.position);
        // The message format is "x,y;dx,dy;moveSpeed;attackSpeed", with invariant culture so
        // decimals use a dot. For example, at (3,4) moving right with speeds 0.5 and 0.3 it sends
        // "3,4;1,0;0.5;0.3".
        string data = $"{x},{y};{movePosition.x},{movePosition.y};{moveSpeed.ToString(CultureInfo.InvariantCulture)};{attackSpeed.ToString(CultureInfo.InvariantCulture)}";

        UDPClient.Instance.SendData("jump_action", data);
    }
    
    private void Move(int moveX, int moveY)
    {
        if (currentState == PlayerState.Jumping || currentState == PlayerState.Attacking) return;
        
        spriteRenderer.flipX = moveX < 0 || (moveX == 0 && spriteRenderer.flipX);
        if (WorldManager.IsWalkable(transform.position + new Vector3(moveX, moveY)))
        {
            // The message is sent before Jump starts moving the player, so it carries the starting
            // cell.
            SendJumpAction(new Vector2Int(moveX, moveY));
            Jump(moveX, moveY);
        }
        else
        {
            Attack(moveX, moveY);
        }
    }

    void Jump(int moveX, int moveY)
    {
        currentSpeed = GetSpeed();

        anim.SetFloat(JumpSpeedMultiplierHash, 1f / currentSpeed);
        anim.SetTrigger(JumpTriggerHash);

        startPosition = transform.position;
        targetPosition = startPosition + new Vector2(moveX, moveY);
        timeToJump = 0;

        currentState = PlayerState.Jumping;
    }

    void JumpTowardsTarget()
    {
        timeToJump += Time.deltaTime;
        float progress = timeToJump / currentSpeed;

        transform.position = Vector2.Lerp(startPosition, targetPosition, progress);
        
        if (progress >= 1f)
        {
            currentState = PlayerState.Idle;
            actionCooldown = actionRecover;
        }
    }
    
    void Attack(int moveX, int moveY)
    {
        // The attack lasts attackSpeed seconds, timed by PerformAttack, and the animator plays at
        // the inverse, so 0.5 s gives 2x.
        currentSpeed = attackSpeed;

        anim.SetFloat(AttackSpeedMultiplierHash, 1f / currentSpeed);
        // Upward input plays the top attack, downward input the down attack, and horizontal input
        // the side attack.
        anim.SetTrigger((moveY > 0 ? AttackTopTriggerHash : (moveY < 0 ? AttackDownTriggerHash : AttackSideTriggerHash)));

        attackDuration = 0;

        currentState = PlayerState.Attacking;
        // Stored here so ApplyDamages hits the cell that was attacked, whenever it is called
        // during the swing.
        attackPosition = transform.position + new Vector3(moveX, moveY);
    }
    
    void PerformAttack()
    {
        attackDuration += Time.deltaTime;
        // The attack ends when attackDuration reaches attackSpeed; no damage is applied here.
        float progress = attackDuration / currentSpeed;

        if (progress >= 1f)
        {
            currentState = PlayerState.Idle;
            actionCooldown = actionRecover;
        }
    }

    public void ApplyDamages()
    {
        // Deals one hit to the prop on the attacked cell and starts a camera shake of intensity
        // 0.1 lasting 0.2 s.
        WorldManager.GetPropObject(attackPosition).Hit(1);
        ShakeManager.Instance.ShakeCamera(0.1f, 0.2f);
    }
    
    float GetSpeed()
    {
        float speedMultiplier = WorldManager.GetTileSettings(transform.position).speedMultiplier;
        // Same duration rule as the enemy: moveSpeed divided by the current tile's multiplier.
        return moveSpeed * (1 / speedMultiplier);
    }

    public void PlayFallEffect()
    {
        fallEffect.Play();
    }
}
