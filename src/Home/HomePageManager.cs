/*
 * Page manager for the home scene: Init does nothing, and once loading is removed it starts the
 * home UI's ShowAnim coroutine.
 */
using UnityEngine;

public class HomePageManager : BasePageManager
{
    public HomeUIController uiController;

    protected override void Init()
    {
    }

    protected override void OnLoadingRemoved()
    {
        uiController.StartCoroutine(uiController.ShowAnim());
    }
}
