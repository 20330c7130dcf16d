/*
 * Holds world changes handed between scenes; SaveLink fills it and LoadGame writes it into a new
 * save.
 */
using UnityEngine;

public class TransmittedWorldModifications : MonoBehaviour
{
    public WorldModificationsData worldModificationsData;
}
