/*
 * Moves an enemy toward the player one grid cell at a time. Each frame Update either continues a
 * jump or, once actionCooldown has run out, asks Pathfinding for a route, shows it through
 * AstarDisplay and turns the route's second cell into a one-cell step. Jump sets a duration from
 * the current tile, and JumpTowardsTarget interpolates over that duration. It then returns to Idle
 * and restarts the cooldown from actionRecover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] public float moveSpeed;
    [SerializeField] public float attackSpeed;
    [SerializeField] public float actionRecover;
// Déclaration des hashes pour les paramètres de l'Animator
    private static readonly int JumpSpeedMultiplierHash = Animator.StringToHash("Jump Speed Multiplier");
    private static readonly int JumpTriggerHash = Animator.StringToHash("Jump");
    private EnemyState currentState = EnemyState.Idle;
    private Vector2 startPosition;
    private Vector2 targetPosition;
    private float timeToJump;
    private float currentSpeed;
    private float actionCooldown;
    private float attackDuration;

    [Header("References")]
    [SerializeField] public ParticleSystem fallEffect;
    [SerializeField] public PlayerController playerController;
    private Animator anim;
    private SpriteRenderer spriteRenderer;
    private List<DisplayNode> currentPath;

    private void Start()
    {
        anim = GetComponent<Animator>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        if (!playerController)
        {
            // Until a PlayerController is found, nothing else runs, so the enemy stays still and
            // its cooldown does not count down.
            playerController = FindObjectOfType<PlayerController>();
        }
        else
        {
            switch (currentState)
            {
                case EnemyState.Jumping:
                    JumpTowardsTarget();
                    break;
                case EnemyState.Idle:
                case EnemyState.Moving:
                    if (actionCooldown <= 0)
                    {
                        HandleMovementSearching();
                    }
                    break;
            }
            actionCooldown -= Time.deltaTime;
        }
    }

    private void HandleMovementSearching()
    {
    currentPath = Pathfinding.FindPath(AstarDisplay.Instance.pathfindingAlgorithm, transform.position, playerController.transform.position, moveSpeed, attackSpeed, actionRecover);
        AstarDisplay.Instance.SetPath(currentPath);
        // The route begins with the enemy's own cell. Fewer than two cells means the enemy already
        // stands on the player's cell or no route was found, which gives an empty list.
        if (currentPath.Count < 2)
        {
            return; // pas assez de chemin
        }

        // Prendre les deux premières cases
        Vector2Int start = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
        Vector2Int next = new Vector2Int(currentPath[1].gridX, currentPath[1].gridY);

        // The step is the offset from the enemy's rounded cell to the next route cell. For
        // example, an enemy at (4,7) with next cell (5,7) steps (1,0).
        int stepX = next.x - start.x;
        int stepY = next.y - start.y;

        // Appeler ta méthode existante
        Move(stepX, stepY);
    }

    private void Move(int moveX, int moveY)
    {
        if (currentState == EnemyState.Jumping) return;

        spriteRenderer.flipX = moveX < 0 || (moveX == 0 && spriteRenderer.flipX);
        // When the next cell is not walkable no jump starts and the cooldown stays expired, so the
        // search runs again on the next frame.
        if (WorldManager.IsWalkable(transform.position + new Vector3(moveX, moveY)))
        {
            Jump(moveX, moveY);
        }
    }

    private void Jump(int moveX, int moveY)
    {
        currentSpeed = GetSpeed();

        // The animator plays at the inverse of the jump duration, so a 0.25 s jump runs the jump
        // animation at 4x.
        anim.SetFloat(JumpSpeedMultiplierHash, 1f / currentSpeed);
        anim.SetTrigger(JumpTriggerHash);

        startPosition = transform.position;
        targetPosition = startPosition + new Vector2(moveX, moveY);
        timeToJump = 0f;

        currentState = EnemyState.Jumping;
    }

    private void JumpTowardsTarget()
    {
        timeToJump += Time.deltaTime;
        float progress = timeToJump / currentSpeed;

        // Lerp clamps progress at 1, so the last frame puts the enemy exactly on the target cell
        // even if the frame overshoots.
        transform.position = Vector2.Lerp(startPosition, targetPosition, progress);

        if (progress >= 1f)
        {
            currentState = EnemyState.Idle;
            actionCooldown = actionRecover;
        }
    }
    
    float GetSpeed()
    {
        float speedMultiplier = WorldManager.GetTileSettings(transform.position).speedMultiplier;
        // Returns the jump duration in seconds: moveSpeed divided by the tile's multiplier. For
        // example, moveSpeed 0.5 on a tile with multiplier 2 gives 0.25 s.
        return moveSpeed * (1 / speedMultiplier);
    }

    public void PlayFallEffect()
    {
        fallEffect.Play();
    }
}
