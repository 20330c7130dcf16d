/// <summary>
/// Enemy states: idle, moving or jumping, with no attacking state.
/// </summary>
public enum EnemyState
{
    Idle,
    Moving,
    Jumping
}
