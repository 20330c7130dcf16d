/// <summary>
/// Player states: idle, moving, jumping or attacking, one more than EnemyState.
/// </summary>
public enum PlayerState
{
    Idle,
    Moving,
    Jumping,
    Attacking
}
