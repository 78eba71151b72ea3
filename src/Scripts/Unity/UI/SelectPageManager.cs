/*
 * When the loading screen is removed, starts the UI controller's ShowUIAnim coroutine on that
 * controller; Init does nothing.
 */
using UnityEngine;

public class SelectPageManager : BasePageManager
{
    public SelectPageUIController uiController;

    protected override void Init()
    {
    }

    protected override void OnLoadingRemoved()
    {
        uiController.StartCoroutine(uiController.ShowUIAnim());
    }
}
