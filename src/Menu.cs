/*
 * Tags a panel GameObject with a name that MenuManager.OpenMenu(string) matches to show it.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    public string menuName;
}
