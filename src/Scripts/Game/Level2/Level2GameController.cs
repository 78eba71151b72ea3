/*
 * Adds a table reference and a selected shape name, defaulting to star.
 */
using UnityEngine;

public class Level2GameController : BaseGameController
{
    [Header("Level2")]
    public GameObject table;

    public string selectedShapeName = "star";
}
