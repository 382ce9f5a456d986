/*
 * Sets the NGUI root's manual height once at start so that a 1024 by 768 layout keeps its width on
 * any screen aspect.
 */
using UnityEngine;


[RequireComponent(typeof(UIRoot))]
public class AdjustUI : MonoBehaviour
{
    private float m_intialHeight;

    void Start()
    {
        var root = GetComponent<UIRoot>();
        m_intialHeight = root.manualHeight;
        AdjustScreen();
    }

    private void AdjustScreen()
    {
        float defaultRatioWidth = 1024;
        float defaultRatioHeight = 768;

        float ratio = defaultRatioWidth / defaultRatioHeight;

        var root = GetComponent<UIRoot>();
        float currentRatio = (float)Screen.width / Screen.height;
        // Height is 1024 divided by the screen aspect, so a 1920x1080 screen gives 1024 / 1.778 =
        // 576.
        root.manualHeight = Mathf.RoundToInt(defaultRatioHeight * ratio / currentRatio);
    }
}
