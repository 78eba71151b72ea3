/*
 * Adds Level1 scene data: a table object plus default shape and ice names.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Level1GameController : BaseGameController
{
    [Header("Level1")]
    public GameObject table;
    public string selectedShapeName = "bear";
    public string selectedIceName = "1";
}
