/*
 * Level 5 game controller, adding no members to BaseGameController.
 */
using UnityEngine;

public class Level5GameController : BaseGameController
{

}
