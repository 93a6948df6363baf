/*
 * Steps through a picture tutorial. Start shows step 0, Next and Prev move one step, and
 * UpdateStep refreshes the image, text, progress label and visible buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLRules : MonoBehaviour
{
    public Sprite[] stepImages;

    public string[] stepDescriptions;

    public Image uiImage;

    public Text uiText;

    public Text uiStepProgress;

    public Button uiButtonPrevStep;

    public Button uiButtonNextStep;

    private int step;


    // Use this for initialization
    void Start()
    {
        this.step = 0;
        UpdateStep();
    }

    public void Next()
    {
        this.step++;
        UpdateStep();
    }

    public void Prev()
    {
        this.step--;
        UpdateStep();
    }

    /// <summary>
    /// Clamps only below zero, so Next relies on its button hiding at the last step.
    /// StepDescriptions needs as many entries as stepImages. The progress label reads, for example,
    /// 2/5.
    /// </summary>
    void UpdateStep()
    {
        if (step < 0)
        {
            step = 0;
        }
        this.uiButtonPrevStep.gameObject.SetActive(this.step > 0);
        this.uiButtonNextStep.gameObject.SetActive(this.step < stepImages.Length - 1);
        this.uiText.text = this.stepDescriptions[step];
        this.uiImage.sprite = this.stepImages[this.step];
        this.uiStepProgress.text = string.Empty + (this.step + 1) + "/" + this.stepImages.Length;

    }
}
