/*
 * Holds the player state handed from the menu to the game; SaveLink fills it from a save.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransmittedPlayerState : MonoBehaviour
{
    public PlayerStateData playerStateData;
}
