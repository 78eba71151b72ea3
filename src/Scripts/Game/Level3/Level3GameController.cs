/*
 * Holds Level 3 selections on top of the base controller: five color entries, the first empty,
 * plus module, bottle and glitter names with defaults.
 */
using UnityEngine;

public class Level3GameController : BaseGameController
{
  [Header("Level3")]
  public string[] selectedColors = new string[] {
    string.Empty,
    "1",
    "2",
    "3",
    "6"
  };
  public string selectedModulName = "1";
  public string selecteBottleName = "jam_1";
  public string selectedGlitterName = "1";
}
