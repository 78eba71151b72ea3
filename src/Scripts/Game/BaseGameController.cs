/*
 * Drives a linear sequence of gameplay steps. NextStep advances an index and StepFactory maps it
 * to one of the assigned step objects. The outgoing step runs Clear, then Next initialises the
 * incoming step, disposes of the old one and reveals the new one. A white block can fade over the
 * screen around the swap. When the numbered steps run out the flow moves to selectServeAndEatStep,
 * and advancing from that step or serveStep loads the select page scene; Skip jumps straight to
 * skipStepIndex.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class BaseGameController : MonoBehaviour
{
    [Header("Tips")]
    public Transform dragTip;
    public Transform mixTip;
    public Transform clickTip;

    [Header("Steps")]
    public BaseStep step1;
    public BaseStep step2;
    public BaseStep step3;
    public BaseStep step4;
    public BaseStep step5;
    public BaseStep step6;
    public BaseStep step7;
    public BaseStep step8;
    public BaseStep step9;
    public BaseStep step10;
    public BaseStep step11;
    public BaseStep step12;
    public BaseStep step13;

    [Header("Last Step")]
    public SelectServeAndEatStep selectServeAndEatStep;

    public ServeStep serveStep;

    [HideInInspector]
    public Texture2D FoodScreenShot;

    /// <summary>
    /// 0 and 1 both map to step1, so the first NextStep from 0 lands on step1.
    /// </summary>
    [SerializeField]
    private int m_Step;
    private BaseStep m_CurrentStep;

    /// <summary>
    /// Skip target; its skip button is hidden on arrival only when this value is greater than 1.
    /// </summary>
    public int skipStepIndex;
    [HideInInspector]
    public float foodScale = 1;

    /// <summary>
    /// Before any step is shown this returns the step for m_Step (setting its stepIndex) without
    /// storing it.
    /// </summary>
    public BaseStep currentStep
    {
        get { if(m_CurrentStep==null)return StepFactory(m_Step);return m_CurrentStep; }
    }

    /// <summary>
    /// Resets the index to 0; the assets come from step1 only while no step has been shown yet.
    /// </summary>
    public DynamicAsset[] GetInitedDynamicAssets()
    {
        m_Step = 0;
        return currentStep.GetComponentsInChildren<DynamicAsset>();
    }

    public void Init()
    {
        dragTip.gameObject.SetActive(false);
        mixTip.gameObject.SetActive(false);
        clickTip.gameObject.SetActive(false);
    }

    /// <summary>
    /// The outgoing step finishes Clear before the next one is built, and stays m_CurrentStep until
    /// Next's Init callback disposes of it.
    /// </summary>
    public void NextStep()
    {
        m_Step++;

        if (m_CurrentStep != null)
        {
            m_CurrentStep.Clear(delegate ()
            {
                InitCurrentStep();
            });
        }
        else
        {
            InitCurrentStep();
        }
    }

    /// <summary>
    /// Does not change m_Step. Killing the white block's tweens and zeroing its alpha means Next
    /// fades it again only for FadeInOut steps.
    /// </summary>
    public void BackToSelectServeAndEatStep()
    {
        m_CurrentStep.Clear(delegate ()
        {
            var newStep = selectServeAndEatStep;
            newStep.gameObject.SetActive(true);
            newStep.uiController.whiteBlock.DOKill();
            newStep.uiController.whiteBlock.color = new Color(1, 1, 1, 0);
            newStep.uiController.whiteBlock.gameObject.SetActive(true);
            if (newStep.stepTran == StepTransition.FadeInOut)
            {
                newStep.uiController.whiteBlock.DOFade(1, 0.5f).OnComplete(delegate ()
                {
                    Next(newStep);
                });
            }
            else
            {
                Next(newStep);
            }
        });
    }

    /// <summary>
    /// Same sequence as BackToSelectServeAndEatStep, targeting serveStep.
    /// </summary>
    public void ToServeStep()
    {
        m_CurrentStep.Clear(delegate ()
            {
                var newStep = serveStep;
                newStep.gameObject.SetActive(true);
                newStep.uiController.whiteBlock.DOKill();
                newStep.uiController.whiteBlock.color = new Color(1, 1, 1, 0);
                newStep.uiController.whiteBlock.gameObject.SetActive(true);
                if (newStep.stepTran == StepTransition.FadeInOut)
                {
                    newStep.uiController.whiteBlock.DOFade(1, 0.5f).OnComplete(delegate ()
                    {
                        Next(newStep);
                    });
                }
                else
                {
                    Next(newStep);
                }
            });
    }

    private void InitCurrentStep()
    {
        BaseStep newStep = StepFactory(m_Step);

        // Past the last assigned step, a numbered step gives way to selectServeAndEatStep, while
        // from that step or serveStep the select page loads instead.
        if (newStep == null)
        {
            if (m_CurrentStep is SelectServeAndEatStep||m_CurrentStep is ServeStep)
            {
                SceneLoading.Create("CCATS1072_SelectPage", 0.6f);
                return;
            }else
                newStep = selectServeAndEatStep;
        }

        newStep.gameObject.SetActive(true);
        newStep.uiController.whiteBlock.gameObject.SetActive(true);
        // FadeInOut steps fade the white block to opaque over 0.5 s before swapping; other steps
        // swap at once.
        if (newStep.stepTran == StepTransition.FadeInOut)
        {
            newStep.uiController.whiteBlock.DOFade(1, 0.5f).OnComplete(delegate ()
            {
                Next(newStep);
            });
        }
        else
        {
            Next(newStep);
        }
    }

    private void Next(BaseStep newStep)
    {
        dragTip.gameObject.SetActive(false);
        clickTip.gameObject.SetActive(false);
        mixTip.gameObject.SetActive(false);

        // The step is pushed 10000 units along z while Init runs; pos holds the shifted value, so
        // subtracting 10000 in the callback restores the original position.
        Vector3 pos = newStep.transform.position;
        pos.z += 10000;
        newStep.transform.position = pos;
        newStep.Init(delegate()
        {
            if (m_CurrentStep != null)
            {
                // These two steps are reactivated later by BackToSelectServeAndEatStep and
                // ToServeStep, so they are only hidden; numbered steps get the new step's
                // DynamicAsset components through their Destroy, then their GameObject is
                // destroyed.
                if (m_CurrentStep is SelectServeAndEatStep || m_CurrentStep is ServeStep)
                {
                    m_CurrentStep.gameObject.SetActive(false);
                }
                else
                {
                    m_CurrentStep.Destroy(newStep.GetComponentsInChildren<DynamicAsset>());
                    UnityEngine.Object.Destroy(m_CurrentStep.gameObject);
                }
            }

            m_CurrentStep = newStep;
            // The alpha test also catches a block that Skip faded in regardless of stepTran; the
            // block fades out over 0.5 s after a 0.6 s delay, and only then is the step shown.
            if (newStep.stepTran == StepTransition.FadeInOut || newStep.uiController.whiteBlock.color.a > 0.5f)
            {
                pos.z -= 10000;
                newStep.transform.position = pos;
                newStep.uiController.whiteBlock.DOFade(0, 0.5f).SetDelay(0.6f).OnComplete(delegate ()
                {
                    newStep.Show();
                    newStep.uiController.whiteBlock.gameObject.SetActive(false);

                    if (skipStepIndex > 1 && skipStepIndex == newStep.stepIndex)
                    {
                        newStep.HideSkipButton();
                    }
                });
            }
            else
            {
                pos.z -= 10000;
                newStep.transform.position = pos;
                newStep.Show();
                newStep.uiController.whiteBlock.gameObject.SetActive(false);

                if (skipStepIndex > 1 && skipStepIndex == newStep.stepIndex)
                {
                    newStep.HideSkipButton();
                }
            }

        });
    }

    /// <summary>
    /// Sets m_Step so later NextStep calls continue from the target. The white block always fades
    /// in and all audio stops before the swap; the current step is not cleared here, and Next
    /// destroys or hides it after the new step's Init.
    /// </summary>
    public void Skip()
    {
        m_Step = skipStepIndex;

        var newStep = StepFactory(skipStepIndex);
        newStep.gameObject.SetActive(true);
        newStep.uiController.whiteBlock.gameObject.SetActive(true);
        newStep.uiController.whiteBlock.DOFade(1, 0.5f).OnComplete(delegate ()
        {
            AudioManager.Instance.StopAll(false);

            Next(newStep);
        });
    }

    /// <summary>
    /// Indices outside 0–13, or unassigned slots (Unity's null test on the object), give null,
    /// which InitCurrentStep treats as the end of the numbered steps. Example: 5 returns step5
    /// stamped with stepIndex 5; 14 returns null.
    /// </summary>
    private BaseStep StepFactory(int step)
    {
        BaseStep newStep = null;
        switch (step)
        {
            case 0:
            case 1:
                newStep = step1;
                break;
            case 2:
                newStep = step2;
                break;
            case 3:
                newStep = step3;
                break;
            case 4:
                newStep = step4;
                break;
            case 5:
                newStep = step5;
                break;
            case 6:
                newStep = step6;
                break;
            case 7:
                newStep = step7;
                break;
            case 8:
                newStep = step8;
                break;
            case 9:
                newStep = step9;
                break;
            case 10:
                newStep = step10;
                break;
            case 11:
                newStep = step11;
                break;
            case 12:
                newStep = step12;
                break;
            case 13:
                newStep = step13;
                break;
        }

        if (newStep)
        {
            newStep.stepIndex = step;
        }

        return newStep;
    }

    /// <summary>
    /// Needs at least two points: the tip jumps to path[0] and tweens to path[1] endlessly (-1
    /// loops); DOKill first stops the previous hint tween.
    /// </summary>
    public void ShowDragTip(Vector3[] path, float during = 1.5f, LoopType loopType = LoopType.Restart)
    {
        dragTip.DOKill();
        dragTip.gameObject.SetActive(true);
        dragTip.transform.position = path[0];
        dragTip.transform.DOMove(path[1], during).SetEase(Ease.InOutSine).SetLoops(-1, loopType);
    }
}
