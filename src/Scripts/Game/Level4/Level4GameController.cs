/*
 * Holds the Level4 choices the steps read: five colour ids, a mould module name and a bottle name.
 */
using UnityEngine;

public class Level4GameController : BaseGameController
{
    [Header("Level4")]
    public string[] selectedColors = new string[] { string.Empty, "1", "2", "3", "6" };
    public string selectedModulName = "1";
	public string selecteBottleName = "jam_1";
}
